/*
 * Builds a list cell for an incoming image message in a group chat. It asks the shared
 * ChatMessageTemplateHelper instance for a layout and uses that layout as the cell's view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingGroupChatImageTemplate : ViewCell  
    {
        public IncomingGroupChatImageTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Matches IncomingImageTemplate except that the second flag is true here.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Image, true, true, false, false);
            // This assignment comes after InitializeComponent, so this layout replaces any view
            // the XAML set.
            View = layout;
        }
    }
}
