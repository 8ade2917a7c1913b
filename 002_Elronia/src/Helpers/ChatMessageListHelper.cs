/*
 * Holds the state a chat message list needs to page in older messages: whether the first scroll
 * has finished, whether an older-message load is in its cool-down, whether the database and the
 * server have run out of messages, and the first message before and after a load. Each property
 * raises a change notification through BaseModel, so bound views react to every assignment.
 * Callers call StartedLoadingOldMessages when a load begins and FinishedLoadingOldMessages when it
 * ends; the awaiting flag then stays set for a short delay, which limits how often further loads
 * can start.
 */
using System;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.Helpers
{
    public class ChatMessageListHelper : BaseModel
    {
        private bool _didFinishInitialScroll;
        private bool _isAwaitingLoadingOlderMessages;
        private bool _didLoadAllMessagesFromDatabase;
        private bool _didLoadAllMessagesFromServer;
        /// <summary>
        /// Stored and announced only; this class never reads the two message fields itself.
        /// </summary>
        private ChatItemTemplate _currentFirstMessage;
        private ChatItemTemplate _newFirstMessageAfterLoadingOlderMessages;

        public bool DidFinishInitialScroll
        {
            get
            {
                return _didFinishInitialScroll;
            }
            set
            {
                _didFinishInitialScroll = value;
                OnPropertyChanged(nameof(DidFinishInitialScroll));
            }
        }
        public bool IsAwaitingLoadingOlderMessages
        {
            get
            {
                return _isAwaitingLoadingOlderMessages;
            }
            set
            {
                _isAwaitingLoadingOlderMessages = value;
                OnPropertyChanged(nameof(IsAwaitingLoadingOlderMessages));
            }
        }
        public bool DidLoadAllMessagesFromDatabase
        {
            get
            {
                return _didLoadAllMessagesFromDatabase;
            }
            set
            {
                _didLoadAllMessagesFromDatabase = value;
                OnPropertyChanged(nameof(DidLoadAllMessagesFromDatabase));
            }
        }
        public bool DidLoadAllMessagesFromServer
        {
            get
            {
                return _didLoadAllMessagesFromServer;
            }
            set
            {
                _didLoadAllMessagesFromServer = value;
                OnPropertyChanged(nameof(DidLoadAllMessagesFromServer));
            }
        }
        public ChatItemTemplate CurrentFirstMessage
        {
            get
            {
                return _currentFirstMessage;
            }
            set
            {
                _currentFirstMessage = value;
                OnPropertyChanged(nameof(CurrentFirstMessage));
            }
        }
        public ChatItemTemplate NewFirstMessageAfterLoadingOlderMessages
        {
            get
            {
                return _newFirstMessageAfterLoadingOlderMessages;
            }
            set
            {
                _newFirstMessageAfterLoadingOlderMessages = value;
                OnPropertyChanged(nameof(NewFirstMessageAfterLoadingOlderMessages));
            }
        }

        /// <summary>
        /// Default cool-down, in seconds, used when FinishedLoadingOldMessages gets no usable
        /// delay.
        /// </summary>
        private readonly double SECONDS_TO_WAIT_BETWEEN_LOADING_OLDER_MESSAGES = 2;

        public ChatMessageListHelper()
        {
            _didFinishInitialScroll = false;
            _isAwaitingLoadingOlderMessages = false;
            _didLoadAllMessagesFromDatabase = false;
            _didLoadAllMessagesFromServer = false;
            _currentFirstMessage = null;
            _newFirstMessageAfterLoadingOlderMessages = null;
        }

        /// <summary>
        /// Sets the flag through the property, so bound views are notified as soon as a load
        /// begins.
        /// </summary>
        public void StartedLoadingOldMessages()
        {
            IsAwaitingLoadingOlderMessages = true;
        }

        /// <summary>
        /// Delay rules: 0 clears the flag at once on the calling thread; a value above 0 and up to
        /// 10 is used as given; anything else falls back to 2 seconds. For example, 5 waits 5 s,
        /// while 12 or the default -1 waits 2 s.
        /// </summary>
        public void FinishedLoadingOldMessages(double delaySeconds = -1)
        {
            try
            {
                if (delaySeconds == 0)
                {
                    IsAwaitingLoadingOlderMessages = false;
                    return;
                }

                var delay = (delaySeconds > 0 && delaySeconds <= 10) ? delaySeconds : SECONDS_TO_WAIT_BETWEEN_LOADING_OLDER_MESSAGES;

                // On UWP the timer itself is started from the main thread; on other platforms it
                // is started from the current thread.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Device.StartTimer(TimeSpan.FromSeconds(delay), () =>
                        {
                            // The flag is cleared on the main thread so that bound UI sees the
                            // change on the UI thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsAwaitingLoadingOlderMessages = false;
                            });

                            // always stop wait period after X seconds
                            return false;
                        });
                    });
                }
                else
                {
                    // Returning false from the callback makes the timer fire only once.
                    Device.StartTimer(TimeSpan.FromSeconds(delay), () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsAwaitingLoadingOlderMessages = false;
                        });

                        // always stop wait period after X seconds
                        return false;
                    });
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("ChatMessageListHelper - FinishedLoadingOldMessages ERROR: " + e.ToString());
            }
        }
    }
}
