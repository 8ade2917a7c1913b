/*
 * Turns a connection status into a view. Only while the status is Connecting does it build a
 * horizontal row holding a small activity indicator in the accent color and a localized connecting
 * label. For any other status it yields null, so the bound content stays empty. Any exception
 * while casting or building, such as a value that is not a status or a missing resource key, is
 * swallowed and also yields null.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

using Elronia.Resx;

using Elronia.Managers;

using Elronia.Templates;

namespace Elronia.ValueConverters {
    public class ConnectingAlertValueConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                // The unboxing cast throws for null or for a value of another type, and the catch
                // then leads to the null result.
                if ((XmppConnectionStatus) value == XmppConnectionStatus.Connecting) {
                    var stackLayout = new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        Padding = 4,
                        Spacing = 0
                    };

                    var activityIndicator = CommonTemplates.GetActivityIndicator(false, false);
                    activityIndicator.HorizontalOptions = LayoutOptions.Start;
                    activityIndicator.HeightRequest = 20;
                    activityIndicator.WidthRequest = 20;
                    activityIndicator.Margin = new Thickness(8, 0);
                    // The indicator is cast to the custom renderer type on UWP and to
                    // ActivityIndicator elsewhere, then its color is set from the AccentColor
                    // resource.
                    if (Device.RuntimePlatform == Device.UWP) {
                        ((Elronia.CustomRenderers.CustomActivityIndicator) activityIndicator).Color = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
                    } else {
                        ((ActivityIndicator) activityIndicator).Color = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
                    }

                    var label = new CustomRenderers.ExtendedLabel {
                        Text = AppResources.ConnectingWithEllipsis,
                        FontSize = (double)Xamarin.Forms.Application.Current.Resources["ListItemTextDetailSize"],
                        Margin = new Thickness (0,12),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    // The indicator is added first so it sits to the left of the label in the
                    // horizontal row.
                    stackLayout.Children.Add(activityIndicator);
                    stackLayout.Children.Add(label);

                    return stackLayout;
                }
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// The converter is one-way only; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
