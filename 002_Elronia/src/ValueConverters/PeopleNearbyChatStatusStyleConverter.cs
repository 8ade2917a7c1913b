/*
 * Builds an ExtendedLabel style for a person's chat status from a bool. True shows the localized
 * chatting text in the confirmation color; false shows the not-chatting text in the latest-message
 * color. Both cases are bold, and both colors are parsed from hex strings in Strings.Instance. A
 * null value returns null before any work is done.
 */
using System;
using Xamarin.Forms;

using System.Globalization;

using Elronia.Resx;

using Elronia.CustomRenderers;

using Elronia.Managers;

using Elronia.Models;

namespace Elronia.ValueConverters {
    public class PeopleNearbyChatStatusStyleConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) return null;
            try {
                // A non-bool value throws here, and the empty catch makes the result null rather
                // than an empty style.
                bool isUserChatting = (bool)value;
                var style = new Style(typeof(ExtendedLabel));

                if (isUserChatting) {
                    style.Setters.Add(new Setter() {
                        Property = Label.TextProperty,
                        Value = AppResources.Chatting
                    });

                    style.Setters.Add(new Setter() {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex(Strings.Instance.ConfirmationColor)
                    });

                    style.Setters.Add(new Setter() {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    });
                } else {
                    style.Setters.Add(new Setter() {
                        Property = Label.TextProperty,
                        Value = AppResources.NotChatting
                    });

                    style.Setters.Add(new Setter() {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex(Strings.Instance.LatestMessageTextColor)
                    });

                    // Both branches set Bold, so the font weight does not change with the status.
                    style.Setters.Add(new Setter() {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    });
                }

                return style;
            } catch (Exception) {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
