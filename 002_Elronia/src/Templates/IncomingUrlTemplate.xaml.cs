/*
 * Builds a list cell for an incoming URL message from a layout produced by the shared
 * ChatMessageTemplateHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingUrlTemplate : ViewCell 
    {
        public IncomingUrlTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Uses the Text message type with the third flag true; in every other argument it
            // matches IncomingTextTemplate.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Text, true, false, true, false);
            View = layout;
        }
    }
}
