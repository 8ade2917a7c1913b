/*
 * Maps an image message's upload state to the view shown beside it: a spinner while uploading, a
 * tappable alert icon on failure, and nothing otherwise. Each Convert call builds a new view.
 * Tapping the alert runs HandleFailIndicatorTappedOptions, which checks the chat connection, asks
 * whether to retry, and hands the message to ChatManager for a resend on a background thread.
 */
using System;
using System.Threading.Tasks;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatImageStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var chatMessageState = (ChatImageUploadState)value;
                switch (chatMessageState)
                {
                    case ChatImageUploadState.Uploading:
                        // Android and iOS use the stock ActivityIndicator and UWP the custom one;
                        // any other platform breaks out and gets null.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                            case Device.iOS:
                                return GetActivityIndicator();
                            case Device.UWP:
                                return GetCustomActivityIndicator();
                        }
                        break;
                    case ChatImageUploadState.Fail:
                        return GetFailIndicator();
                    default:
                        return null;
                }
            }
            catch (Exception) { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

        private ActivityIndicator GetActivityIndicator()
        {
            var actIndecator = new ActivityIndicator()
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true,
                WidthRequest = 20.0,
                HeightRequest = 20.0,
                Color = Color.Black,
                Opacity = 0.2
            };
            return actIndecator;
        }

        private CustomActivityIndicator GetCustomActivityIndicator() => new CustomActivityIndicator()
        {
            WidthRequest = 20.0,
            HeightRequest = 20.0,
            IsEnabled = true,
            IsVisible = true
        };

        private ExtendedImage GetFailIndicator()
        {
            var image = new ExtendedImage()
            {
                Margin = 0,
            };

            // This try covers casting the sender and queueing the work, and shows the generic
            // error toast if either fails; errors inside the queued work are swallowed there
            // instead.
            image.SingleTap += (s, e) =>
            {
                try
                {
                    HandleFailIndicatorTappedOptions((View)s);
                }
                catch (Exception)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.Error);
                }
            };

            // iOS draws the icon at 30 units, Android and UWP at 20; only Android uses the bare
            // file name.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    image.WidthRequest = 20;
                    image.HeightRequest = 20;
                    image.Source = "alert.png";
                    break;
                case Device.iOS:
                    image.WidthRequest = 30;
                    image.HeightRequest = 30;
                    image.Source = "images/alert.png";
                    break;
                case Device.UWP:
                    image.WidthRequest = 20;
                    image.HeightRequest = 20;
                    image.Source = "images/alert.png";
                    break;
            }
            return image;
        }

        private void HandleFailIndicatorTappedOptions(View view)
        {
            // The work is queued on the main thread because it reads the view, shows an action
            // sheet and changes IsEnabled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // With the chat stream down a resend cannot go out, so the user gets the
                    // no-connection toast and no sheet is shown.
                    if (!App.XmppHelper.IsStreamActive())
                    {
                        DeviceControlManager.Instance.ShowToast(AppResources.NoInternetConnection);
                        return;
                    }
                    // The tapped image's BindingContext must be the row's ChatItemTemplate;
                    // anything else throws and is swallowed by the catch below.
                    var chatItemTemplate = (ChatItemTemplate)view.BindingContext;
                    ChatMessage chatMessage = chatItemTemplate.Message;
                    var action = await Application.Current.MainPage.DisplayActionSheet(
                        AppResources.MessageNotSent,
                        AppResources.Cancel,
                        null,
                        AppResources.TryAgain);

                    // Cancel or any other choice leaves the message as it is.
                    if (action.Equals(AppResources.TryAgain))
                    {
                        // Disabling the icon stops a second tap from starting another resend while
                        // this one runs.
                        view.IsEnabled = false;

                        // Resending runs off the main thread: Null and Image messages go through
                        // ResendImage, audio and video are skipped, and every other file type goes
                        // through ResendFile.
                        await Task.Run(() =>
                        {
                            switch (chatMessage.MessageType)
                            {
                                case ChatFileType.Null:
                                case ChatFileType.Image:
                                    ChatManager.Instance.ResendImage(chatMessage);
                                    break;
                                case ChatFileType.Audio:
                                case ChatFileType.Video:
                                    break;
                                default:
                                    ChatManager.Instance.ResendFile(chatMessage);
                                    break;
                            }
                        });
                    }
                }
                catch (Exception) { }
            });
        }
    }
}
