using System;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.Views;
using Xamarin.Forms;

namespace Elronia.Templates
{
    /// <summary>
    /// Last row of a one-to-one chat whose partner is not in the contact list. Its button opens
    /// the partner's profile, built from the chat room, where the contact can be added.
    /// </summary>
    public class ContactNotAddedTemplate : ViewCell
    {
        readonly ChatViewModel _chatViewModel;

        public ContactNotAddedTemplate(ChatViewModel chatViewModel)
        {
            _chatViewModel = chatViewModel;

            var addButton = new Button
            {
                Text = AppResources.AddFriend,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            addButton.Clicked += OnAddButtonClicked;

            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8),
                Children = { addButton }
            };
        }

        private async void OnAddButtonClicked(object sender, EventArgs e)
        {
            try
            {
                ElroniaContact contact = FriendManager.Instance.CreateContactFromChatRoom(_chatViewModel.ChatRoom);
                if (contact != null)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactInfoPage(contact, false, true, false, _chatViewModel.ChatRoom.id));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ContactNotAddedTemplate - OnAddButtonClicked ERROR: " + ex.ToString());
            }
        }
    }
}
