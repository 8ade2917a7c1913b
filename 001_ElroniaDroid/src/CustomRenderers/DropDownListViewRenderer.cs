/*
 * Renders the shared DropDownListView as an Android Spinner of mail accounts. On first attach, the
 * renderer copies each EmailUserViewModel from ItemsSource into a SpinnerMailUser with an icon. It
 * then inflates a Spinner from the customspinner layout and gives it a SpinnerAdapter over that
 * list. When the user picks an entry, the renderer marks it as current, refreshes the adapter and
 * passes the element's Command a new EmailUserViewModel for that account.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Elronia.CustomRenderers;
using Elronia.Droid.CustomRenderers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
 
[assembly: ExportRenderer(typeof(DropDownListView), typeof(DropDownListViewRenderer))]
namespace Elronia.Droid.CustomRenderers
{
    public class DropDownListViewRenderer : ViewRenderer<DropDownListView, Spinner>
    {
        /// <summary>
        /// Snapshot of ItemsSource taken when the spinner is created; it does not change if
        /// ItemsSource changes later.
        /// </summary>
        private List<SpinnerMailUser> Items
        {
            get;
            set;
        }

        public DropDownListViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<DropDownListView> e)
        {
            SpinnerAdapter adapter = null;
            try
            {
                base.OnElementChanged(e);
                // The list and spinner are built only once, while no native control exists yet.
                if (Control == null)
                {
                    Items = new List<SpinnerMailUser>();
                    // Each item must be an EmailUserViewModel; any other type throws an
                    // InvalidCastException, which is logged below and leaves the renderer without
                    // a control.
                    foreach (EmailUserViewModel item in Element.ItemsSource)
                    {
                        var mailBoxUser = item.MailBoxUser;
                        var Value = item.MailName;
                        var IsCurrentMail = item.IsCurrentMail;
                        int imageId = Resource.Drawable.icon_mail;

                        // The entry with no mailbox user whose name equals the localized
                        // AddAccount text gets the add icon; every other entry gets the mail icon.
                        if (mailBoxUser == null && Value == AppResources.AddAccount)
                        {
                            imageId = Resource.Drawable.icon_add;
                        }

                        Items.Add(new SpinnerMailUser(mailBoxUser, Value, imageId, IsCurrentMail));

                    }

                    // Context must be an Activity, or this line throws and the error is logged.
                    // The layout is inflated with no parent, and only the Spinner is taken from
                    // it.
                    Spinner spinner = (Context as Android.App.Activity).LayoutInflater
                        .Inflate(Resource.Layout.customspinner, null)
                        .FindViewById<Spinner>(Resource.Id.CommonSpinnerResights);

                    adapter = new SpinnerAdapter(Context, Items, Element);

                    spinner.Adapter = adapter;

                    bool initialLayoutSelection = true;
                    spinner.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs args) =>
                    {
                        if (initialLayoutSelection)
                        {
                            initialLayoutSelection = false;
                            return;
                        }
                        // With three accounts and position 2 chosen, all three are first set to
                        // not current, then only item 2 is set, so exactly one entry stays marked.
                        var targetElement = Items[args.Position];
                        foreach (var x in Items)
                        {
                            x.SetIsCurrent(false);
                        }
                        Items[args.Position].SetIsCurrent(true);
                        adapter.NotifyDataSetChanged();
                        // The command gets a new view model with just the mailbox user and name.
                        // The ItemSelected that Spinner raises for the first item when it is first
                        // laid out is skipped above.
                        var emailUser = new EmailUserViewModel()
                        {
                            MailBoxUser = targetElement.GetMailBoxUser(),
                            MailName = targetElement.GetName(),
                        };
                        Element.Command?.Execute(emailUser);
                    };
                    SetNativeControl(spinner);
                }
                var oldElement = e.OldElement;
                var newElement = e.NewElement;
            }
            catch (Exception ex)
            {
                Elronia.Managers.LogManager.Instance.Log("DropDownListViewRenderer OnElementChanged error:" + ex.ToString());
            }
        }
    }
}
