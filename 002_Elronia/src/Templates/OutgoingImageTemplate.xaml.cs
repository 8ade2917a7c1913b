/*
 * Builds a list cell for an outgoing image message using a layout from the shared
 * ChatMessageTemplateHelper instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class OutgoingImageTemplate : ViewCell  
    {
        public OutgoingImageTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // Uses EndAndExpand, End alignment and the Outgoing colours. The first flag is false
            // here, whereas each incoming template passes true.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.EndAndExpand, TextAlignment.End, 
                                                          currentInstance.OutgoingBackgroundColor, currentInstance.OutgoingTextColor,
                                                          currentInstance.OutgoingTimeColor, MessageType.Image, false, false, false, false);
            View = layout;
        }
    }
}
