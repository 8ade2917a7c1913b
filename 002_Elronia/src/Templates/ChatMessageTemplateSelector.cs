/*
 * Picks the Xamarin.Forms cell template for each entry in a chat list. The selector builds one
 * DataTemplate per message variant in its constructor and hands those same instances back from
 * OnSelectTemplate. That method unwraps a ChatItemTemplate and either returns the not-a-contact
 * template or defers to GetMessageTemplate. GetMessageTemplate sorts a message by audience (people
 * nearby, group chat, otherwise), then by direction, then by its Subject and URL flag.
 * OutgoingPeopleNearbyLocationTemplate is one of the cell types those templates create, and it
 * builds its view through the shared ChatMessageTemplateHelper.
 */
using System;
using Elronia.Models;
using Elronia.ViewModels;
using Xamarin.Forms;

namespace Elronia.Templates
{
    /// <summary>
    /// The constructor takes the chat view model only because the not-a-contact cell needs it;
    /// every other template is built from a cell type alone.
    /// </summary>
    public class ChatMessageTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Templates for incoming messages that are neither people-nearby nor group chat; the
        /// matching outgoing block below serves both this case and outgoing group chat.
        /// </summary>
        readonly DataTemplate incomingTextMessageDataTemplate;
        readonly DataTemplate incomingImageDataTemplate;
        readonly DataTemplate incomingUrlDataTemplate;
        readonly DataTemplate incomingFileDataTemplate;
        readonly DataTemplate incomingVideoDataTemplate;
        readonly DataTemplate incomingAudioDataTemplate;
        readonly DataTemplate incomingLocationDataTemplate;

        /// <summary>
        /// Incoming group-chat templates; there is no outgoing group-chat set, and
        /// GetMessageTemplate sends outgoing group messages to the plain outgoing templates.
        /// </summary>
        readonly DataTemplate incomingGroupChatTextMessageDataTemplate;
        readonly DataTemplate incomingGroupChatImageDataTemplate;
        readonly DataTemplate incomingGroupChatUrlDataTemplate;
        readonly DataTemplate incomingGroupChatFileDataTemplate;
        readonly DataTemplate incomingGroupChatVideoDataTemplate;
        readonly DataTemplate incomingGroupChatAudioDataTemplate;
        readonly DataTemplate incomingGroupChatLocationDataTemplate;

        /// <summary>
        /// Incoming people-nearby templates. They are chosen before the group-chat set whenever a
        /// message carries the people-nearby flag.
        /// </summary>
        readonly DataTemplate incomingPeopleNearbyTextDataTemplate;
        readonly DataTemplate incomingPeopleNearbyImageDataTemplate;
        readonly DataTemplate incomingPeopleNearbyUrlDataTemplate;
        readonly DataTemplate incomingPeopleNearbyFileDataTemplate;
        readonly DataTemplate incomingPeopleNearbyVideoDataTemplate;
        readonly DataTemplate incomingPeopleNearbyAudioDataTemplate;
        readonly DataTemplate incomingPeopleNearbyLocationDataTemplate;

        /// <summary>
        /// Outgoing templates shared by messages that are not people-nearby, whether group chat or
        /// not.
        /// </summary>
        readonly DataTemplate outgoingTextMessageDataTemplate;
        readonly DataTemplate outgoingImageDataTemplate;
        readonly DataTemplate outgoingUrlDataTemplate;
        readonly DataTemplate outgoingFileDataTemplate;
        readonly DataTemplate outgoingVideoDataTemplate;
        readonly DataTemplate outgoingAudioDataTemplate;
        readonly DataTemplate outgoingLocationDataTemplate;

        readonly DataTemplate outgoingPeopleNearbyTextDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyImageDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyUrlDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyFileDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyVideoDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyAudioDataTemplate;
        readonly DataTemplate outgoingPeopleNearbyLocationDataTemplate;

        /// <summary>
        /// Cell shown for a NotFriend chat item in place of any message bubble.
        /// </summary>
        readonly DataTemplate contactNotAddedTemplate;

        Color incomingBackgroundColor = Color.Default;
        Color incomingTextColor = Color.Default;
        Color incomingTimeColor = Color.Default;
        Color outgoingBackgroundColor = Color.Default;
        Color outgoingTextColor = Color.Default;
        Color outgoingTimeColor = Color.Default;

        /// <summary>
        /// Creates every template once, so each call to OnSelectTemplate returns one of these same
        /// instances and the list can recycle cells per template instead of meeting a new template
        /// for every item.
        /// </summary>
        public ChatMessageTemplateSelector(ChatViewModel bindingContext)
        {
            // Type-based templates make Xamarin.Forms create the cell through its parameterless
            // constructor each time a cell is needed.
            this.incomingTextMessageDataTemplate = new DataTemplate(typeof(IncomingTextTemplate));
            this.incomingImageDataTemplate = new DataTemplate(typeof(IncomingImageTemplate));
            this.incomingUrlDataTemplate = new DataTemplate(typeof(IncomingUrlTemplate));
            this.incomingFileDataTemplate = new DataTemplate(typeof(IncomingFileTemplate));
            this.incomingVideoDataTemplate = new DataTemplate(typeof(IncomingVideoTemplate));
            this.incomingAudioDataTemplate = new DataTemplate(typeof(IncomingAudioTemplate));
            this.incomingLocationDataTemplate = new DataTemplate(typeof(IncomingLocationTemplate));

            this.incomingGroupChatTextMessageDataTemplate = new DataTemplate(typeof(IncomingGroupChatTextTemplate));
            this.incomingGroupChatImageDataTemplate = new DataTemplate(typeof(IncomingGroupChatImageTemplate));
            this.incomingGroupChatUrlDataTemplate = new DataTemplate(typeof(IncomingGroupChatUrlTemplate));
            this.incomingGroupChatFileDataTemplate = new DataTemplate(typeof(IncomingGroupChatFileTemplate));
            this.incomingGroupChatVideoDataTemplate = new DataTemplate(typeof(IncomingGroupChatVideoTemplate));
            this.incomingGroupChatAudioDataTemplate = new DataTemplate(typeof(IncomingGroupChatAudioTemplate));
            this.incomingGroupChatLocationDataTemplate = new DataTemplate(typeof(IncomingGroupChatLocationTemplate));

            this.incomingPeopleNearbyTextDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyTextTemplate));
            this.incomingPeopleNearbyImageDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyImageTemplate));
            this.incomingPeopleNearbyUrlDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyUrlTemplate));
            this.incomingPeopleNearbyFileDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyFileTemplate));
            this.incomingPeopleNearbyVideoDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyVideoTemplate));
            this.incomingPeopleNearbyAudioDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyAudioTemplate));
            this.incomingPeopleNearbyLocationDataTemplate = new DataTemplate(typeof(IncomingPeopleNearbyLocationTemplate));

            this.outgoingTextMessageDataTemplate = new DataTemplate(typeof(OutgoingTextTemplate));
            this.outgoingImageDataTemplate = new DataTemplate(typeof(OutgoingImageTemplate));
            this.outgoingUrlDataTemplate = new DataTemplate(typeof(OutgoingUrlTemplate));
            this.outgoingFileDataTemplate = new DataTemplate(typeof(OutgoingFileTemplate));
            this.outgoingVideoDataTemplate = new DataTemplate(typeof(OutgoingVideoTemplate));
            this.outgoingAudioDataTemplate = new DataTemplate(typeof(OutgoingAudioTemplate));
            this.outgoingLocationDataTemplate = new DataTemplate(typeof(OutgoingLocationTemplate));

            this.outgoingPeopleNearbyTextDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyTextTemplate));
            this.outgoingPeopleNearbyImageDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyImageTemplate));
            this.outgoingPeopleNearbyUrlDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyUrlTemplate));
            this.outgoingPeopleNearbyFileDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyFileTemplate));
            this.outgoingPeopleNearbyVideoDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyVideoTemplate));
            this.outgoingPeopleNearbyAudioDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyAudioTemplate));
            this.outgoingPeopleNearbyLocationDataTemplate = new DataTemplate(typeof(OutgoingPeopleNearbyLocationTemplate));

            // A factory delegate is used because ContactNotAddedTemplate takes the view model; the
            // lambda captures bindingContext, so every cell it creates receives the object passed
            // to this constructor.
            this.contactNotAddedTemplate = new DataTemplate(() =>
            {
                return new ContactNotAddedTemplate(bindingContext);
            });
        }

        /// <summary>
        /// Returns null for a null item, for item types other than MessageTemplate and NotFriend,
        /// and whenever anything inside throws.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // A direct cast means an item of another type throws InvalidCastException, which
                // the empty catch turns into a null result; a null item casts to null and is
                // stopped by the next check.
                var chatItem = (ChatItemTemplate)item;
                if (chatItem is null) return null;

                switch (chatItem.Type)
                {
                    case ChatItemTemplateType.MessageTemplate: return GetMessageTemplate(chatItem);
                    case ChatItemTemplateType.NotFriend: return this.contactNotAddedTemplate;
                }
            }
            catch (Exception)
            {

            }

            // Reached for unmatched Type values and after any swallowed exception, such as a null
            // Subject met inside GetMessageTemplate.
            return null;
        }

        /// <summary>
        /// Tests run in a fixed order: audience first, then direction through IsIncoming, then
        /// Subject against five subject strings, then HasUrl, falling back to text. Earlier tests
        /// win, so a message flagged both people-nearby and group chat gets a people-nearby
        /// template, and an image subject beats HasUrl. For example, an incoming group message
        /// whose Subject equals XmppSubjectVoice fails the people-nearby test, passes the group
        /// test, misses image, file and video, and returns incomingGroupChatAudioDataTemplate.
        /// </summary>
        DataTemplate GetMessageTemplate(ChatItemTemplate chatItem)
        {
            // The null-conditional also covers a null chatItem; a chat item without a message
            // yields no template.
            var message = chatItem?.Message;
            if (message is null) return null;

            if (message.IsPeopleNearbyMessage)
            {
                if (message.IsIncoming())
                {
                    // Equals is called on Subject itself, so a null Subject throws here;
                    // OnSelectTemplate catches that, and the item gets no template.
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return incomingPeopleNearbyImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return incomingPeopleNearbyFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return incomingPeopleNearbyVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return incomingPeopleNearbyAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return incomingPeopleNearbyLocationDataTemplate;

                    // The URL check follows the five subject checks, so only a message with none
                    // of those subjects can get the link template.
                    if (message.HasUrl) return incomingPeopleNearbyUrlDataTemplate;

                    // Anything left, including an unrecognized Subject without a URL, renders as
                    // plain text.
                    return incomingPeopleNearbyTextDataTemplate;
                }
                else
                {
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return outgoingPeopleNearbyImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return outgoingPeopleNearbyFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return outgoingPeopleNearbyVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return outgoingPeopleNearbyAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return outgoingPeopleNearbyLocationDataTemplate;

                    if (message.HasUrl) return outgoingPeopleNearbyUrlDataTemplate;

                    return outgoingPeopleNearbyTextDataTemplate;
                }
            }
            else if (message.IsGroupChatMessage)
            {
                if (message.IsIncoming())
                {
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return incomingGroupChatImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return incomingGroupChatFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return incomingGroupChatVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return incomingGroupChatAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return incomingGroupChatLocationDataTemplate;

                    if (message.HasUrl) return incomingGroupChatUrlDataTemplate;

                    return incomingGroupChatTextMessageDataTemplate;
                }
                else
                {
                    // Outgoing group messages reuse the plain outgoing templates, so a change to
                    // those cells affects both kinds of conversation.
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return outgoingImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return outgoingFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return outgoingVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return outgoingAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return outgoingLocationDataTemplate;

                    if (message.HasUrl) return outgoingUrlDataTemplate;

                    return outgoingTextMessageDataTemplate;
                }
            }
            else
            {
                // Any message with neither the people-nearby nor the group-chat flag takes this
                // branch, split only by direction and content.
                if (message.IsIncoming())
                {
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return incomingImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return incomingFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return incomingVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return incomingAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return incomingLocationDataTemplate;

                    if (message.HasUrl) return incomingUrlDataTemplate;

                    return incomingTextMessageDataTemplate;
                }
                else
                {
                    if (message.Subject.Equals(Strings.Instance.XmppSubjectImage)) return outgoingImageDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectFile)) return outgoingFileDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVideo)) return outgoingVideoDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectVoice)) return outgoingAudioDataTemplate;

                    if (message.Subject.Equals(Strings.Instance.XmppSubjectLocation)) return outgoingLocationDataTemplate;

                    if (message.HasUrl) return outgoingUrlDataTemplate;

                    return outgoingTextMessageDataTemplate;
                }
            }
        }
    }

    /// <summary>
    /// List cell for a location message sent in a people-nearby conversation, laid out on the
    /// outgoing side with the helper's outgoing colors.
    /// </summary>
    public class OutgoingPeopleNearbyLocationTemplate : ViewCell
    {
        public OutgoingPeopleNearbyLocationTemplate()
        {
            // The helper is a shared singleton, and Color is a value type, so its outgoing colors
            // are copied into the layout when each cell is created.
            var helper = ChatMessageTemplateHelper.Instance;
            // EndAndExpand with end text alignment pushes the bubble to the trailing edge, and
            // MessageType.Location asks the helper for its location layout rather than a text one.
            View = helper.GetMessageLayout(
                LayoutOptions.EndAndExpand,
                TextAlignment.End,
                helper.OutgoingBackgroundColor,
                helper.OutgoingTextColor,
                helper.OutgoingTimeColor,
                MessageType.Location,
                false,
                false,
                false,
                true,
                null);
        }
    }
}
