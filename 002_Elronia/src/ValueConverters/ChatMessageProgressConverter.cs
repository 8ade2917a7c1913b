/*
 * Converts a chat message for its progress display, but Convert returns null for every value, null
 * or not. The private helpers choose a receipt glyph from a message's received and sent flags, and
 * per-platform paths for the sending and send-failed animations.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ValueConverters
{
    public class ChatMessageProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            try
            {
                return null;
            }
            catch (Exception) { return null; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

        private object GetCheckMarkByPlatform(ChatMessage message)
        {
            // Received outranks sent, so a message with both flags gets the first glyph, and
            // neither flag gives the third; the platform plays no part.
            if (message.MessageReceived)
                return "\uF382";
            else if (message.MessageSent)
                return "\uF383";
            else return "\uF35A";
        }

        private ImageSource GetProgressImageSourceByPlatform()
        {
            ImageSource source = null;
            // Android loads the GIF by bare name and iOS and UWP from images/; any other platform
            // gets null.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    source = ImageSource.FromFile("messagesending.gif");
                    break;
                case Device.iOS:
                case Device.UWP:
                    source = ImageSource.FromFile("images/messagesending.gif");
                    break;
            }
            return source;
        }

        private ImageSource GetSendFailedImageSourceByPlatform()
        {
            ImageSource source = null;
            // Follows the same per-platform path rule as the sending image, for the failure
            // animation.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    source = ImageSource.FromFile("sendfailed.gif");
                    break;
                case Device.iOS:
                case Device.UWP:
                    source = ImageSource.FromFile("images/sendfailed.gif");
                    break;
            }
            return source;
        }
    }
}
