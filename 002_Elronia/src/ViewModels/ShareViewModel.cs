using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.ShareAPI;
using Elronia.Resx;
using Xamarin.Forms;
using User = Elronia.Models.Json.NSUserDefaults.User;
using ChatRoom = Elronia.Models.Json.NSUserDefaults.ChatRoom;
using Contact = Elronia.Models.Json.NSUserDefaults.Contact;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the share sheet of the share extension: the chats and contacts that the app
    /// stored for it, searchable and selectable. Share hands the chosen ones to the extension,
    /// which sends the shared content to them; Cancel closes the sheet.
    /// </summary>
    public class ShareViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by Share with the chosen chats and contacts and the signed-in user; the handler
        /// adds the content and sends it.
        /// </summary>
        public event EventHandler<ShareMessageEventArgs> ShareRequested;

        /// <summary>
        /// Raised by Cancel.
        /// </summary>
        public event EventHandler Cancelled;

        readonly User _user;
        readonly List<ShareableEndpoint> _chatEndpoints;
        readonly List<ShareableEndpoint> _contactEndpoints;

        ObservableCollection<ShareableEndpointItemTemplate> _shareableEndpoints;
        string _message = string.Empty;
        bool _areControlsEnabled = true;
        bool _isShareButtonEnabled;

        public ShareViewModel(User user, ChatRoom[] chatRooms, Contact[] contacts, ImageSource defaultAvatar, ImageSource defaultGroupChatAvatar)
        {
            _user = user;

            // The latest chats first; times are milliseconds since the Unix epoch, as text.
            _chatEndpoints = (chatRooms ?? new ChatRoom[0])
                .Where(x => !string.IsNullOrWhiteSpace(x.FriendAccount))
                .OrderByDescending(x => ParseTimeStamp(x.LastMessageTime))
                .Select(x => new ShareableEndpoint
                {
                    Name = string.IsNullOrWhiteSpace(x.ChatRoomName) ? x.FriendAccount.Split('@')[0] : x.ChatRoomName,
                    BareJid = x.FriendAccount,
                    IsGroupChat = x.IsGroupChat,
                    LastMessageTime = x.LastMessageTime,
                    AvatarImageSource = GetAvatar(x.AvatarUrl, null, x.IsGroupChat ? defaultGroupChatAvatar : defaultAvatar)
                })
                .ToList();

            _contactEndpoints = (contacts ?? new Contact[0])
                .Where(x => !string.IsNullOrWhiteSpace(x.Account))
                .Select(x => new ShareableEndpoint
                {
                    Name = string.IsNullOrWhiteSpace(x.Name) ? x.Account.Split('@')[0] : x.Name,
                    BareJid = x.Account,
                    IsGroupChat = false,
                    AvatarImageSource = GetAvatar(x.AvatarUrl, x.AvatarFilePath, defaultAvatar)
                })
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            _shareableEndpoints = new ObservableCollection<ShareableEndpointItemTemplate>();
            ShowEndpoints(null);
        }

        #region Properties

        public ObservableCollection<ShareableEndpointItemTemplate> ShareableEndpoints
        {
            get { return _shareableEndpoints; }
            set
            {
                _shareableEndpoints = value;
                OnPropertyChanged(nameof(ShareableEndpoints));
            }
        }

        /// <summary>
        /// Shown above the list when it is empty.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Off once Share or Cancel was tapped.
        /// </summary>
        public bool AreControlsEnabled
        {
            get { return _areControlsEnabled; }
            set
            {
                _areControlsEnabled = value;
                OnPropertyChanged(nameof(AreControlsEnabled));
            }
        }

        /// <summary>
        /// On while at least one chat or contact is chosen.
        /// </summary>
        public bool IsShareButtonEnabled
        {
            get { return _isShareButtonEnabled; }
            set
            {
                _isShareButtonEnabled = value;
                OnPropertyChanged(nameof(IsShareButtonEnabled));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The page passes both texts lower-cased.
        /// </summary>
        public void HandleSearchTextChanged(string oldText, string newText)
        {
            if (oldText == newText)
            {
                return;
            }

            ShowEndpoints(newText);
        }

        public void HandleListItemClicked(ShareableEndpoint endpoint)
        {
            if (endpoint == null || !AreControlsEnabled)
            {
                return;
            }

            endpoint.IsSelected = !endpoint.IsSelected;
            IsShareButtonEnabled = GetSelectedEndpoints().Length > 0;
        }

        public void HandleShareButtonClicked()
        {
            try
            {
                var selectedEndpoints = GetSelectedEndpoints();
                if (!AreControlsEnabled || selectedEndpoints.Length == 0)
                {
                    return;
                }

                AreControlsEnabled = false;
                IsShareButtonEnabled = false;

                ShareRequested?.Invoke(this, new ShareMessageEventArgs
                {
                    ShareableEndPoints = selectedEndpoints,
                    User = _user
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ShareViewModel - HandleShareButtonClicked ERROR: " + ex.ToString());
            }
        }

        public void HandleCancelButtonClicked()
        {
            AreControlsEnabled = false;
            IsShareButtonEnabled = false;
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A chat or contact matches when one of its words, its whole name or its account starts
        /// with the search text.
        /// </summary>
        void ShowEndpoints(string searchText)
        {
            Func<ShareableEndpoint, bool> matches = x => string.IsNullOrWhiteSpace(searchText)
                || x.DisplayNameSplitByWhiteSpace.Any(key => key.ToLower().StartsWith(searchText.Trim()));

            var chats = _chatEndpoints.Where(matches).ToList();
            var contacts = _contactEndpoints.Where(matches).ToList();

            var items = new ObservableCollection<ShareableEndpointItemTemplate>();
            AddSection(items, AppResources.ShareRecentChats, chats);
            AddSection(items, AppResources.ShareContacts, contacts);
            ShareableEndpoints = items;

            Message = items.Count == 0 ? AppResources.ShareNothingFound : string.Empty;
        }

        static void AddSection(ObservableCollection<ShareableEndpointItemTemplate> items, string headerText, List<ShareableEndpoint> endpoints)
        {
            if (endpoints.Count == 0)
            {
                return;
            }

            items.Add(new ShareableEndpointItemTemplate { Type = ShareableEndpointType.Header, HeaderText = headerText });
            foreach (var endpoint in endpoints)
            {
                items.Add(new ShareableEndpointItemTemplate { Type = ShareableEndpointType.Normal, Item = endpoint });
            }
        }

        ShareableEndpoint[] GetSelectedEndpoints()
        {
            return _chatEndpoints.Concat(_contactEndpoints).Where(x => x.IsSelected).ToArray();
        }

        /// <summary>
        /// The saved picture first, then the one on the server, else the default.
        /// </summary>
        static ImageSource GetAvatar(string avatarUrl, string avatarFilePath, ImageSource defaultAvatar)
        {
            if (!string.IsNullOrWhiteSpace(avatarFilePath))
            {
                return ImageSource.FromFile(avatarFilePath);
            }

            Uri uri;
            if (!string.IsNullOrWhiteSpace(avatarUrl) && Uri.TryCreate(ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(avatarUrl), UriKind.Absolute, out uri))
            {
                return new UriImageSource { Uri = uri, CachingEnabled = true, CacheValidity = TimeSpan.FromDays(3) };
            }

            return defaultAvatar;
        }

        static long ParseTimeStamp(string timeStamp)
        {
            long value;
            return long.TryParse(timeStamp, out value) ? value : 0;
        }

        #endregion
    }
}
