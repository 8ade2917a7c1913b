/*
 * Chooses a list cell template for each item: a checkbox row for Normal endpoints and a header
 * band for Header items. Both templates are built once in the constructor and reused for every
 * item.
 */
using System;


using Elronia.Models;
using Elronia.Templates;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class ShareEndpointTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate normalTemplate;
        private readonly DataTemplate headerTemplate;

        public ShareEndpointTemplateSelector(ImageSource checkboxChecked, ImageSource checkboxUnchecked)
        {
            // A factory lambda is used because ShareableEndpointTemplate needs the two checkbox
            // images, which a type-based DataTemplate cannot pass.
            this.normalTemplate = new DataTemplate(() =>
            {
                return new ShareableEndpointTemplate(checkboxChecked, checkboxUnchecked);
            });

            this.headerTemplate = new DataTemplate(typeof(ShareableEndpointHeaderTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // An item of another type makes the cast throw, and a null item passes the cast as
                // null. Both cases, like an unmatched Type, end by returning null.
                var ift = (ShareableEndpointItemTemplate)item;
                if (ift != null)
                {
                    switch (ift.Type)
                    {
                        case ShareableEndpointType.Normal:
                            return this.normalTemplate;
                        case ShareableEndpointType.Header:
                            return this.headerTemplate;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }
    }
}
