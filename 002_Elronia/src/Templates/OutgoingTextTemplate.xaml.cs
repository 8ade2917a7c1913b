/*
 * Builds a list cell for an outgoing text message, taking its view from ChatMessageTemplateHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    public partial class OutgoingTextTemplate : ViewCell 
    {
        public OutgoingTextTemplate()
        {
            InitializeComponent();

            var currentInstance = ChatMessageTemplateHelper.Instance;
            // All four flags are false, so this is the plainest combination among these templates.
            var layout = currentInstance.GetMessageLayout(LayoutOptions.EndAndExpand, TextAlignment.End,
                                                          currentInstance.OutgoingBackgroundColor, currentInstance.OutgoingTextColor,
                                                          currentInstance.OutgoingTimeColor, MessageType.Text, false, false, false, false);
            View = layout;
        }
    }
}
