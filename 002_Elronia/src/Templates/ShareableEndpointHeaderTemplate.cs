/*
 * Renders a list section header as a light gray band holding a small dark label, whose text binds
 * to HeaderText on the cell's item.
 */
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class ShareableEndpointHeaderTemplate : ViewCell
    {
        public ShareableEndpointHeaderTemplate()
        {
            var grayFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(0),
                Padding = new Thickness(8, 2),
                Content = new Label
                {
                    FontSize = 12,
                    TextColor = Color.FromHex("#0b0b0b")
                }
            };

            // Content is typed as View, so the binding targets Label.TextProperty on it directly.
            grayFrame.Content.SetBinding(Label.TextProperty, "HeaderText");

            this.View = grayFrame;
        }
    }
}
