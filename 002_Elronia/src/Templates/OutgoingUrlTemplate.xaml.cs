/*
 * Builds a list cell for an outgoing URL message from a layout supplied by
 * ChatMessageTemplateHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class OutgoingUrlTemplate : ViewCell  
    {
        public OutgoingUrlTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Uses the Text type with the third flag true, which is the only difference from
            // OutgoingTextTemplate.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.EndAndExpand, TextAlignment.End,
                                                          currentInstance.OutgoingBackgroundColor, currentInstance.OutgoingTextColor,
                                                          currentInstance.OutgoingTimeColor, MessageType.Text, false, false, true, false);
            View = layout;
        }
    }
}
