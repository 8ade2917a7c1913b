/*
 * Maps a connection status to a new Label style whose setters supply both the localized status
 * text and its color. NotConnected and Connecting use the cancel color, and Connected uses the
 * confirmation color; each color is parsed from a hex string held by Strings.Instance. A status
 * that matches none of the three cases returns a style with no setters. If the cast or a color
 * lookup throws, the exception is swallowed and an empty Label style is returned, so the binding
 * always receives a Style.
 */
using System;
using System.Globalization;
using Xamarin.Forms;


using Elronia.Resx;


using Elronia.Managers;

using Elronia.Templates;


using Elronia.Models;

namespace Elronia.ValueConverters {
    public class ConnectionStatusConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var connectionStatus = (XmppConnectionStatus) value;
                // A fresh Style is built on each call, so every conversion result is its own
                // instance.
                var style = new Style(typeof (Label));

                switch (connectionStatus) {
                    case XmppConnectionStatus.NotConnected:
                        style.Setters.Add(new Setter() {
                            Property = Label.TextProperty,
                            Value = AppResources.NotConnected
                        });

                        style.Setters.Add(new Setter() {
                            Property = Label.TextColorProperty,
                            Value = Color.FromHex(Strings.Instance.CancelColor)
                        });
                        break;
                    // Connecting shares the cancel color with NotConnected, so only the text tells
                    // these two states apart.
                    case XmppConnectionStatus.Connecting:
                        style.Setters.Add(new Setter() {
                            Property = Label.TextProperty,
                            Value = AppResources.Connecting
                        });

                        style.Setters.Add(new Setter() {
                            Property = Label.TextColorProperty,
                            Value = Color.FromHex(Strings.Instance.CancelColor)
                        });
                        break;
                    case XmppConnectionStatus.Connected:
                        style.Setters.Add(new Setter() {
                            Property = Label.TextProperty,
                            Value = AppResources.Connected
                        });

                        style.Setters.Add(new Setter() {
                            Property = Label.TextColorProperty,
                            Value = Color.FromHex(Strings.Instance.ConfirmationColor)
                        });
                        break;
                }

                // This line is also reached when no case matched, which gives a style without
                // setters.
                return style;
            } catch (Exception) {
            }
            return new Style(typeof(Label));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
