/*
 * Builds an ExtendedLabel style for a conversation's latest-message preview from a tuple of
 * message text and draft text. With no draft the label shows the message text; with a non-blank
 * draft it shows the localized draft marker in bold instead. Null input returns null, while a cast
 * or resource failure is logged and answered with an empty style.
 */
using System;
using Xamarin.Forms;

using System.Globalization;

using Elronia.Resx;

using Elronia.CustomRenderers;

using Elronia.Managers;

using Elronia.Models;

namespace Elronia.ValueConverters {
    public class LatestMessageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) return null;
            try {
                var latestMessageTuple = (Tuple<string,string>)value;
                // On UWP this flag is cleared and the style is based on the platform's list-item
                // detail text style. The color setters below are therefore added only on other
                // platforms.
                bool isUWP = true;
                var style = new Style(typeof(ExtendedLabel));

                if (Device.RuntimePlatform == Device.UWP){
                    style.BasedOn = Device.Styles.ListItemDetailTextStyle;
                    isUWP = false;
                }

                // Item2 decides the branch. For example, ("Hi", " ") counts as having no draft and
                // shows "Hi".
                if (string.IsNullOrWhiteSpace(latestMessageTuple.Item2)) {
                    style.Setters.Add(new Setter() {
                        Property = Label.TextProperty,
                        Value = latestMessageTuple.Item1
                    });

                    if (isUWP) {
                        style.Setters.Add(new Setter() {
                            Property = Label.TextColorProperty,
                            Value = (Color)Xamarin.Forms.Application.Current.Resources["LatestMessageTextColor"]
                        });
                    }
                } else {
                    style.Setters.Add(new Setter() {
                        Property = Label.TextProperty,
                        Value = AppResources.MessageDraft
                    });

                    style.Setters.Add(new Setter() {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    });

                    // The draft color comes from LatestMessageDraftTextColor, a different resource
                    // from the plain preview color.
                    if (isUWP) {
                        style.Setters.Add(new Setter() {
                            Property = Label.TextColorProperty,
                            Value = (Color)Xamarin.Forms.Application.Current.Resources["LatestMessageDraftTextColor"]
                        });
                    }
                }

                return style;
            } catch (Exception ex) {
                LogManager.Instance.Log("LatestMessageConverter - Convert ERROR: " + ex.Message);
            }
            return new Style(typeof(ExtendedLabel));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
