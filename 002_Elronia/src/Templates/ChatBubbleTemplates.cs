using Xamarin.Forms;

namespace Elronia.Templates
{
    /// <summary>
    /// A chat bubble cell built, like IncomingTextTemplate and OutgoingTextTemplate, from
    /// ChatMessageTemplateHelper.GetMessageLayout. Incoming bubbles sit at the start in the
    /// incoming colours, outgoing ones at the end in the outgoing colours. URL bubbles are text
    /// bubbles with hasUrl set.
    /// </summary>
    public abstract class ChatBubbleTemplate : ViewCell
    {
        /// <summary>
        /// The flags go straight to GetMessageLayout. The two sides differ only in alignment,
        /// colours and the isIncoming value passed after type.
        /// </summary>
        protected ChatBubbleTemplate(bool isIncoming, MessageType type, bool isGroupChatMessage, bool hasUrl, bool isPeopleNearbyMessage)
        {
            var helper = ChatMessageTemplateHelper.Instance;
            // Start keeps an incoming bubble at its own width. In a StackLayout parent,
            // EndAndExpand also claims the spare space, which pushes an outgoing bubble to the
            // end.
            View = isIncoming
                ? helper.GetMessageLayout(LayoutOptions.Start, TextAlignment.Start,
                                          helper.IncomingBackgroundColor, helper.IncomingTextColor,
                                          helper.IncomingTimeColor, type, true, isGroupChatMessage, hasUrl, isPeopleNearbyMessage)
                : helper.GetMessageLayout(LayoutOptions.EndAndExpand, TextAlignment.End,
                                          helper.OutgoingBackgroundColor, helper.OutgoingTextColor,
                                          helper.OutgoingTimeColor, type, false, isGroupChatMessage, hasUrl, isPeopleNearbyMessage);
        }
    }

    /// <summary>
    /// The positional flags are (isIncoming, type, isGroupChatMessage, hasUrl,
    /// isPeopleNearbyMessage). They are all bool, so swapping two still compiles and quietly gives
    /// a different bubble.
    /// </summary>
    public class IncomingAudioTemplate : ChatBubbleTemplate
    {
        public IncomingAudioTemplate() : base(true, MessageType.Audio, false, false, false) { }
    }

    public class IncomingFileTemplate : ChatBubbleTemplate
    {
        public IncomingFileTemplate() : base(true, MessageType.File, false, false, false) { }
    }

    public class IncomingVideoTemplate : ChatBubbleTemplate
    {
        public IncomingVideoTemplate() : base(true, MessageType.Video, false, false, false) { }
    }

    public class IncomingLocationTemplate : ChatBubbleTemplate
    {
        public IncomingLocationTemplate() : base(true, MessageType.Location, false, false, false) { }
    }

    /// <summary>
    /// Only incoming bubbles have group chat variants here. Every outgoing template passes
    /// isGroupChatMessage false.
    /// </summary>
    public class IncomingGroupChatAudioTemplate : ChatBubbleTemplate
    {
        public IncomingGroupChatAudioTemplate() : base(true, MessageType.Audio, true, false, false) { }
    }

    public class IncomingGroupChatFileTemplate : ChatBubbleTemplate
    {
        public IncomingGroupChatFileTemplate() : base(true, MessageType.File, true, false, false) { }
    }

    public class IncomingGroupChatVideoTemplate : ChatBubbleTemplate
    {
        public IncomingGroupChatVideoTemplate() : base(true, MessageType.Video, true, false, false) { }
    }

    public class IncomingGroupChatLocationTemplate : ChatBubbleTemplate
    {
        public IncomingGroupChatLocationTemplate() : base(true, MessageType.Location, true, false, false) { }
    }

    /// <summary>
    /// People nearby templates pass isPeopleNearbyMessage true and isGroupChatMessage false. No
    /// template here sets both flags.
    /// </summary>
    public class IncomingPeopleNearbyTextTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyTextTemplate() : base(true, MessageType.Text, false, false, true) { }
    }

    public class IncomingPeopleNearbyImageTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyImageTemplate() : base(true, MessageType.Image, false, false, true) { }
    }

    /// <summary>
    /// A URL bubble is a Text bubble with hasUrl true. No separate MessageType is used for links.
    /// </summary>
    public class IncomingPeopleNearbyUrlTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyUrlTemplate() : base(true, MessageType.Text, false, true, true) { }
    }

    public class IncomingPeopleNearbyFileTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyFileTemplate() : base(true, MessageType.File, false, false, true) { }
    }

    public class IncomingPeopleNearbyVideoTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyVideoTemplate() : base(true, MessageType.Video, false, false, true) { }
    }

    public class IncomingPeopleNearbyAudioTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyAudioTemplate() : base(true, MessageType.Audio, false, false, true) { }
    }

    public class IncomingPeopleNearbyLocationTemplate : ChatBubbleTemplate
    {
        public IncomingPeopleNearbyLocationTemplate() : base(true, MessageType.Location, false, false, true) { }
    }

    public class OutgoingAudioTemplate : ChatBubbleTemplate
    {
        public OutgoingAudioTemplate() : base(false, MessageType.Audio, false, false, false) { }
    }

    public class OutgoingFileTemplate : ChatBubbleTemplate
    {
        public OutgoingFileTemplate() : base(false, MessageType.File, false, false, false) { }
    }

    public class OutgoingVideoTemplate : ChatBubbleTemplate
    {
        public OutgoingVideoTemplate() : base(false, MessageType.Video, false, false, false) { }
    }

    public class OutgoingLocationTemplate : ChatBubbleTemplate
    {
        public OutgoingLocationTemplate() : base(false, MessageType.Location, false, false, false) { }
    }

    /// <summary>
    /// Same flags as the incoming People nearby text bubble, except isIncoming is false.
    /// </summary>
    public class OutgoingPeopleNearbyTextTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyTextTemplate() : base(false, MessageType.Text, false, false, true) { }
    }

    public class OutgoingPeopleNearbyImageTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyImageTemplate() : base(false, MessageType.Image, false, false, true) { }
    }

    public class OutgoingPeopleNearbyUrlTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyUrlTemplate() : base(false, MessageType.Text, false, true, true) { }
    }

    public class OutgoingPeopleNearbyFileTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyFileTemplate() : base(false, MessageType.File, false, false, true) { }
    }

    public class OutgoingPeopleNearbyVideoTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyVideoTemplate() : base(false, MessageType.Video, false, false, true) { }
    }

    public class OutgoingPeopleNearbyAudioTemplate : ChatBubbleTemplate
    {
        public OutgoingPeopleNearbyAudioTemplate() : base(false, MessageType.Audio, false, false, true) { }
    }
}
