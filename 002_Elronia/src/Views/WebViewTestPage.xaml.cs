/*
 * Lays out a test page in code: a header of four labels and a separator, a web view that fills the
 * remaining space, and a footer label. The web view's scroll events drive the header. Scrolling
 * away from the top animates the header's height to zero, and returning to the top animates it
 * back to the height it had before its first collapse. Two local variables captured by the scroll
 * handler carry that state from one event to the next.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using HtmlAgilityPack;

using Acr.UserDialogs;

using Elronia.Models;
using Elronia.CustomRenderers;
using Elronia.Models.EventArgs;
using Elronia.Resx;
using Elronia.Templates;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewTestPage : ContentPage
    {
        public WebViewTestPage()
        {
            InitializeComponent();

            CreateLayout();
        }

        void CreateLayout()
        {
            var contentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // iOS safe area paddings
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                // Safe-area padding is applied only on iOS; other platforms keep the zero padding
                // from the initializer.
                contentLayout.Padding = App.iOSNavPagePadding;
            }

            var headerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            headerLayout.Children.Add(new Label
            {
                Text = "label 1",
                Margin = new Thickness(8, 4)
            });

            headerLayout.Children.Add(new Label
            {
                Text = "label 2",
                Margin = new Thickness(8, 4)
            });

            headerLayout.Children.Add(new Label
            {
                Text = "label 3",
                Margin = new Thickness(8, 4)
            });

            headerLayout.Children.Add(new Label
            {
                Text = "label 4",
                Margin = new Thickness(8, 4)
            });

            headerLayout.Children.Add(CommonTemplates.GetListViewSeparator());

            var webView = new ExtendedWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new UrlWebViewSource { Url = "http://portal.example/" },
                Margin = 0,
                ZoomToFit = true,
            };

            // Closure state shared by every scroll event. isHeaderHidden keeps each animation from
            // restarting on every event, and -1 marks a header height not yet measured.
            bool isHeaderHidden = false;
            double originalHeaderHeight = -1;
            webView.OnScroll += (s, e) =>
            {
                // This branch can only run after the hide branch has set isHeaderHidden, so
                // originalHeaderHeight has already been measured by then.
                if (e.NewY <= 0 && isHeaderHidden)
                {
                    isHeaderHidden = false;
                    // The animation is posted to the main thread, where Xamarin.Forms layout
                    // changes run.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Action<double> callback = input => headerLayout.HeightRequest = input;
                        // For a header measured at 120, HeightRequest grows from 0 to 120 with
                        // cubic easing.
                        headerLayout.Animate("showheader", callback, 0, originalHeaderHeight, easing: Easing.CubicIn);
                    });
                }
                else if (e.NewY > 0 && !isHeaderHidden)
                {
                    isHeaderHidden = true;

                    // We save the height that the header originally had
                    if (originalHeaderHeight < 0)
                    {
                        originalHeaderHeight = headerLayout.Height;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Action<double> callback = input => headerLayout.HeightRequest = input;
                        // For the same 120-high header, HeightRequest shrinks from 120 to 0, and
                        // the web view takes the space it frees.
                        headerLayout.Animate("hideheader", callback, originalHeaderHeight, 0, easing: Easing.CubicIn);
                    });
                }
            };

            contentLayout.Children.Add(headerLayout);
            // FillAndExpand lets the web view grow into whatever height the collapsing header
            // gives up.
            contentLayout.Children.Add(webView);
            // The footer stays below the web view and is not touched by the scroll animation.
            contentLayout.Children.Add(new Label { Text = "footer" });
            Content = contentLayout;
        }
    }
}
