/*
 * Builds a list cell for an incoming text message, taking its whole view from
 * ChatMessageTemplateHelper.GetMessageLayout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingTextTemplate : ViewCell 
    {
        public IncomingTextTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Text, true, false, false, false);
            // Set after InitializeComponent, so the helper's layout replaces any XAML content.
            View = layout;
        }
    }
}
