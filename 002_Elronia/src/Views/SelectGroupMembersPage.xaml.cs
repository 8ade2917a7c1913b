/*
 * Builds, in code, a page for picking the contacts in a group chat. Each row shows a checkbox, an
 * avatar and a display name, all bound to an InviteModelTemplate in the view model's ContactList.
 * Both constructors create a SelectGroupMembersViewModel, make it the binding context, and then
 * build the layout and the toolbar. The toolbar reads DoesGroupAlreadyExist, so the view model
 * must exist before it is built. Tapping a row and changing its checkbox both send the contact and
 * its new selected state to the view model's SelectContact, and the toolbar button runs
 * NextButtonCommand. When the page disappears, the view model's event handlers are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elronia.CustomRenderers;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Templates;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CheckBox = Elronia.CustomRenderers.CheckBox;
using FileImageSource = Xamarin.Forms.FileImageSource;

namespace Elronia.Views
{
    public partial class SelectGroupMembersPage : ContentPage
    {
        /// <summary>
        /// Every handler below uses this field, and each constructor sets it before any layout or
        /// binding is built.
        /// </summary>
        private SelectGroupMembersViewModel _selectGroupMembersViewModel;
        public SelectGroupMembersPage()
        {
            InitializeComponent();

            // Starts a new group from a snapshot of the current contacts. ToList makes a new list,
            // so contacts added to or removed from FriendManager's list later do not appear here.
            // The group is marked as not existing yet, no room id is given, and the group chat
            // text is used as the name.
            _selectGroupMembersViewModel =
                new SelectGroupMembersViewModel(FriendManager.Instance.ContactList.ToList(), false, null, AppResources.GroupChat);
            BindingContext = _selectGroupMembersViewModel;

            Title = AppResources.SelectGroupMembersPageTitle;

            CreateLayout();
            CreateToolbarItems();
            SetUpLoadingIndicators();
        }

        /// <summary>
        /// The caller supplies the contacts and room details. With doesGroupAlreadyExist true, the
        /// toolbar button reads Invite instead of Create.
        /// </summary>
        public SelectGroupMembersPage(List<ElroniaContact> contactList, bool doesGroupAlreadyExist, string roomJid, string roomName)
        {
            InitializeComponent();

            _selectGroupMembersViewModel =
                new SelectGroupMembersViewModel(contactList, doesGroupAlreadyExist, roomJid, roomName);
            BindingContext = _selectGroupMembersViewModel;

            Title = AppResources.SelectGroupMembersPageTitle;

            CreateLayout();
            CreateToolbarItems();
            SetUpLoadingIndicators();
        }

        private void SetUpLoadingIndicators()
        {
        }

        protected override void OnAppearing()
        {
            LogManager.Instance.Log("SelectGroupMembersPage ONAPPEARING");
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs after the base call every time the page stops showing, not only when it is
            // closed for good.
            _selectGroupMembersViewModel.RemoveEventHandlers();
        }

        /// <summary>
        /// The sender is a row's checkbox, and its BindingContext is that row's
        /// InviteModelTemplate. isChecked goes straight to SelectContact. Any failure, such as a
        /// cast that yields null, is logged and then dropped.
        /// </summary>
        private void OnCheckboxChanged(object sender, bool isChecked)
        {
            try
            {
                var checkbox = sender as CheckBox;
                var item = checkbox.BindingContext as InviteModelTemplate;
                var contact = item.Contact;

                _selectGroupMembersViewModel.SelectContact(contact, isChecked);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SelectGroupMembersPage - OnCheckboxChanged ERROR: " + ex.Message);
            }
        }
        /// <summary>
        /// Reads the row from SelectedItem, flips its IsSelected and passes the new value to
        /// SelectContact. For example, a row at false becomes true and its contact is reported as
        /// selected.
        /// </summary>
        private void OnContactListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var listView = sender as ListView;
                var model = listView.SelectedItem as InviteModelTemplate;

                // This return also skips the reset of SelectedItem at the end of the method.
                if (model == null) { return; }

                model.IsSelected = !model.IsSelected;
                _selectGroupMembersViewModel.SelectContact(model.Contact, model.IsSelected);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"SelectGroupMembersPage - OnContactListItemTapped ERROR: {ex.Message}");
            }

            // Always de-select the row.
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Must run after the view model is assigned, because the button text depends on
        /// DoesGroupAlreadyExist. The command is found by binding against the page's
        /// BindingContext.
        /// </summary>
        private void CreateToolbarItems()
        {
            var okToolbarItem = new ToolbarItem
            {
                Text = _selectGroupMembersViewModel.DoesGroupAlreadyExist ? AppResources.Invite : AppResources.Create,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };

            okToolbarItem.SetBinding(MenuItem.CommandProperty, "NextButtonCommand");

            // UWP is the only platform given an icon file.
            if (Device.RuntimePlatform == Device.UWP)
            {
                okToolbarItem.Icon = new FileImageSource()
                {
                    File = "images/check.png"
                };
            }

            ToolbarItems.Add(okToolbarItem);
        }

        private void CreateLayout()
        {
            var rootLayout = new StackLayout()
            {
                Padding = 0
            };

            // RecycleElement reuses cell views as the list scrolls, so what a cell shows comes
            // only from its bindings to its current item.
            var listView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
            {
                PlaceholderBackground = Color.FromHex("#00FFFFFF"),
                SeparatorColor = (Color)Xamarin.Forms.Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
            };

            listView.SetBinding(ListView.ItemsSourceProperty, "ContactList");
            listView.ItemTapped += OnContactListItemTapped;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    listView.SeparatorVisibility = SeparatorVisibility.None;
                    break;

                case Device.iOS:
                    // On taller iOS screens the top padding is the narrow nav bar height plus 18;
                    // with a bar height of 44, for example, the list starts 62 below the top.
                    // Shorter screens use the shared iOS page padding.
                    if (App.ScreenHeight > App.iOS4InchsScreenHeight)
                    {
                        rootLayout.Padding = new Thickness(0, (App.iOSNarrowNavBarHeight + 18), 0, 0);
                    }
                    else
                    {
                        rootLayout.Padding = App.iOSNavPagePadding;
                    }
                    break;

                default:
                    break;
            }

            // The factory runs once for each cell that is created, so every cell gets its own
            // checkbox and its own handler subscription.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                return new ViewCell
                {
                    View = (StackLayout)GetSelectableContactListViewCell()
                };
            });

            rootLayout.Children.Add(listView);

            Content = rootLayout;
        }
        /// <summary>
        /// Binding paths are relative to an InviteModelTemplate: the checkbox uses IsSelected, and
        /// the avatar and the name go through the Contact property.
        /// </summary>
        StackLayout GetSelectableContactListViewCell()
        {
            var mainContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 8,
            };

            var checkboxContainer = new ContentView()
            {
                VerticalOptions = LayoutOptions.Center,
            };

            var checkbox = new CheckBox()
            {
                WidthRequest = 30,
                Margin = new Thickness(8, 0, 0, 0),
            };
            checkbox.SetBinding(CheckBox.CheckedProperty, "IsSelected");
            // Each checkbox reports through OnCheckboxChanged, which finds the contact from the
            // checkbox's own BindingContext and not from the list's selection.
            checkbox.CheckedChanged += OnCheckboxChanged;

            checkboxContainer.Content = checkbox;

            View imgContainer = CommonTemplates.GetAvatarImage(40, LayoutOptions.Start, Xamarin.Forms.LayoutOptions.Center, 0, "Contact.AvatarImageSource", null);

            var lblContactName = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextSize"],
                FontAttributes = FontAttributes.Bold,
            };
            lblContactName.SetBinding(Label.TextProperty, "Contact.DisplayName");

            mainContainer.Children.Add(checkboxContainer);
            mainContainer.Children.Add(imgContainer);
            mainContainer.Children.Add(lblContactName);

            return mainContainer;
        }
    }
}
