/*
 * Pairs one chat message with a display template type and a media playback state for a chat list;
 * HasAppeared is a plain flag with no notification, and the playback state starts as NotPlaying.
 */
namespace Elronia.Models
{
    public class ChatItemTemplate : BaseModel
    {
        ChatMessage _message;
        public ChatMessage Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        ChatItemTemplateType _type;
        public ChatItemTemplateType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        public bool HasAppeared { get; set; }

        ChatMediaState _mediaState;
        public ChatMediaState MediaState
        {
            get
            {
                return _mediaState;
            }
            set
            {
                // Raises MediaState only on a real change, so setting the same state again does
                // not trigger bindings.
                if (_mediaState!=value)
                {
                    _mediaState = value;
                    OnPropertyChanged("MediaState");
                }
            }
        }

        public ChatItemTemplate()
        {
            _mediaState = ChatMediaState.NotPlaying;
        }
    }
}
