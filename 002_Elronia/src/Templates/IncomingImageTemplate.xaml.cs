/*
 * Builds a list cell for an incoming image message by requesting a layout from the shared
 * ChatMessageTemplateHelper instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class IncomingImageTemplate : ViewCell 
    {
        public IncomingImageTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // All the trailing flags are false; IncomingGroupChatImageTemplate differs only in
            // setting the second one to true.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                                          currentInstance.IncomingBackgroundColor, currentInstance.IncomingTextColor,
                                                          currentInstance.IncomingTimeColor, MessageType.Image, true, false, false, false);
            View = layout;
        }
    }
}
