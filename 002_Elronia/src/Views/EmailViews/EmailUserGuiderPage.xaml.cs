/*
 * Builds a help index page in code: a scrolling stack with a headed list of chat questions and a
 * headed list of email questions, all taken from localized resources. Tapping any row opens a
 * ShowUserGuiderPage for that question, with the question text as its title. The email list's
 * entries depend on the platform.
 */
using Elronia.Resx;
using Elronia.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views.EmailViews
{
    public partial class EmailUserGuiderPage : ContentPage
    {
        /// <summary>
        /// CreateLayout runs after InitializeComponent and sets Content itself.
        /// </summary>
        public EmailUserGuiderPage()
        {
            InitializeComponent();
            CreateLayout();
        }


        public void CreateLayout()
        {

            var scroll = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            StackLayout container = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical};
            //talking

            container.Children.Add(new Label { Text = AppResources.TalkingQuestion, Margin = new Thickness(10), VerticalOptions = LayoutOptions.Center, FontSize = (double)Application.Current.Resources["ListItemTextSize"], FontAttributes = FontAttributes.Bold });
            container.Children.Add(new ContentView { HeightRequest = 0.5, BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"] });
            // Both lists get fixed heights because they are stacked inside one ScrollView together
            // with their headers.
            ListView messageListViewTalking = new ListView(ListViewCachingStrategy.RecycleElement) { HeightRequest = 550 };
            messageListViewTalking.ItemsSource = new String[]{
                AppResources.HowAddFriend,
                AppResources.HowInviteFriend,
                AppResources.HowChatFriend,
                AppResources.HowCreateGroup,
                AppResources.HowDeleteFriend,
                AppResources.HowSortContact,
                AppResources.HowGroupInformationFriend,
                AppResources.HowCopyDeleteMessage,
                AppResources.HowAddFriendGroup,
                AppResources.HowDeleteLeaveGroup,
                AppResources.HowRejoinGroup,
                AppResources.HowSearchFriend};
            // Clearing SelectedItem removes the highlight, so the same row can be tapped again
            // later.
            messageListViewTalking.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                // Rows are plain strings, so the tapped text is passed both as the guide key and
                // as the page title.
                string item = (string)e.Item;
                ShowUserGuiderPage(item);

            };

            container.Children.Add(messageListViewTalking);
            //email
            container.Children.Add(new Label { Text = AppResources.EmailQuestion, Margin = new Thickness(10), FontSize = (double)Application.Current.Resources["ListItemTextSize"], FontAttributes = FontAttributes.Bold });
            container.Children.Add(new ContentView { HeightRequest = 0.5, BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"] });

            // No caching strategy is passed here, unlike the chat list, so the ListView default
            // applies.
            ListView messageListViewEmail = new ListView { HeightRequest = 300 };
            // Only iOS and Android assign ItemsSource; on any other platform the email list stays
            // empty.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                messageListViewEmail.ItemsSource = new String[]{
                AppResources.HowKnowLoginEmails,
                AppResources.HowLoginMultipleEmail,
                AppResources.HowWriteNewEmail,
                AppResources.HowSendEmail,
                AppResources.HowReplyForwardEmail,
                AppResources.HowSearchEmail,
                AppResources.HowGetNewEmailNotification};
            }
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                // The Android list starts with an extra entry and leaves out the new-email
                // notification question that iOS shows.
                messageListViewEmail.ItemsSource = new String[]{
                 AppResources.HowCanReciveSpreadEmail,
                AppResources.HowKnowLoginEmails,
                AppResources.HowLoginMultipleEmail,
                AppResources.HowWriteNewEmail,
                AppResources.HowSendEmail,
                AppResources.HowReplyForwardEmail,
                AppResources.HowSearchEmail
            };
            }
            messageListViewEmail.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                string item = (string)e.Item;
                ShowUserGuiderPage(item);
            };
            container.Children.Add(messageListViewEmail);
            scroll.Content = container;
            ContentView contentView = new ContentView
            {
                Content = scroll,
                Padding = Device.RuntimePlatform == "iOS" ? App.iOSNavPagePadding : new Thickness(0, 0, 0, 0)
            };
            Content = contentView;
        }


        /// <summary>
        /// async void lets this be called from the tap handlers while the push onto the navigation
        /// stack is still awaited.
        /// </summary>
        private async void ShowUserGuiderPage(string item)
        {
            await Navigation.PushAsync(new ShowUserGuiderPage(item) { Title = item });
        }
    }
}
