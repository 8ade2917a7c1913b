/*
 * Shows a contact's avatar through the inherited cachedImage. On Android and iOS, each change of
 * binding context reassigns the image source from the bound contact. On UWP the source is left to
 * whatever binding AddSourceBinding set up.
 */
using FFImageLoading.Forms;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.Templates
{
    // needed to cache images
    public class ConnectWithPeopleViewCell : CachedImageViewCell
    {
        public ConnectWithPeopleViewCell(View customView) : base(customView)
        {
        }

        public void AddSourceBinding(string bindingName)
        {
            cachedImage.SetBinding(CachedImage.SourceProperty, bindingName);
        }

        protected override void OnBindingContextChanged()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:
                        // The source is cleared first so a recycled cell shows no stale avatar,
                        // and a null context leaves the image empty.
                        cachedImage.Source = null;

                        // The cast throws if the cell is bound to anything other than an
                        // ElroniaContact.
                        var contact = (ElroniaContact)BindingContext;
                        if (contact == null) return;

                        cachedImage.Source = contact.AvatarImageSource;
                    break;
                case Device.UWP:
                    break;
            }
                base.OnBindingContextChanged();
        }
    }
}
