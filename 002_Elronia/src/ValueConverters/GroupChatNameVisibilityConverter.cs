/*
 * Decides whether a chat message shows its sender name. It returns true only for group-chat
 * messages whose sender resource is not blank and differs from the current user's JidUser.
 * Non-group messages give false, and so does a null or wrong-typed value or a null sender
 * resource, since these throw and are caught.
 */
using System;
using Xamarin.Forms;

using System.Globalization;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


using Elronia.Models;

namespace Elronia.ValueConverters {
    public class GroupChatNameVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var message = (ChatMessage)value;
                if (message.IsGroupChatMessage) {
                    return !message.FromJidResource.Equals (App.User.JidUser) && !string.IsNullOrWhiteSpace (message.FromJidResource);
                } else {
                    return false;
                }
            } catch (Exception) {
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
