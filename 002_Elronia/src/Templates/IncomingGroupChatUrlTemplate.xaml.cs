/*
 * Builds a list cell for an incoming URL message in a group chat from a layout supplied by
 * ChatMessageTemplateHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingGroupChatUrlTemplate : ViewCell
    {
        public IncomingGroupChatUrlTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Passes MessageType.Text, since no URL type is used. Setting the third flag to true
            // is the only difference from IncomingGroupChatTextTemplate.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Text, true, true, true, false);
            View = layout;
        }
    }
}
