/*
 * Builds a list cell for an incoming text message in a group chat, using a layout built by the
 * shared ChatMessageTemplateHelper instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingGroupChatTextTemplate : ViewCell 
    {
        public IncomingGroupChatTextTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Matches IncomingTextTemplate except that the second flag is true; all three colours
            // come from the helper's Incoming set.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Text, true, true, false, false);
            View = layout;
        }
    }
}
