/*
 * A selectable share target, flagged as a group chat or not, whose search tokens are kept in
 * DisplayNameSplitByWhiteSpace. Setting Name or BareJid rebuilds those tokens, but only once both
 * are non-blank. Before that the array keeps its previous value, which starts empty.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Elronia.Models
{
    public class ShareableEndpoint : BaseModel
    {
        #region Fields

        private string _name = null;
        private string _bareJid = null;
        private bool _isGroupChat = false;
        private string _lastMessageTime = string.Empty;
        private bool _isSelected = false;

        /// <summary>
        /// Starts as an empty array, not null, so readers can enumerate it before Name and BareJid
        /// are both set.
        /// </summary>
        private string[] _displayNameSplitByWhiteSpace = new string[] { };
        private ImageSource _avatarImageSource = null;

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
                SetDisplayNameSplitByWhiteSpace();
            }
        }

        public string BareJid
        {
            get
            {
                return _bareJid;
            }
            set
            {
                _bareJid = value;
                OnPropertyChanged("BareJid");
                SetDisplayNameSplitByWhiteSpace();
            }
        }

        public bool IsGroupChat
        {
            get
            {
                return _isGroupChat;
            }
            set
            {
                _isGroupChat = value;
                OnPropertyChanged("IsGroupChat");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string LastMessageTime
        {
            get
            {
                return _lastMessageTime;
            }
            set
            {
                _lastMessageTime = value;
                OnPropertyChanged("LastMessageTime");
            }
        }

        public string[] DisplayNameSplitByWhiteSpace
        {
            get
            {
                return _displayNameSplitByWhiteSpace;
            }
            set
            {
                _displayNameSplitByWhiteSpace = value;
                OnPropertyChanged("DisplayNameSplitByWhiteSpace");
            }
        }

        public ImageSource AvatarImageSource
        {
            get
            {
                return _avatarImageSource;
            }
            set
            {
                _avatarImageSource = value;
                OnPropertyChanged("AvatarImageSource");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the lowercased words of Name, adds the whole lowercased name only when there is
        /// more than one word, and then adds the part of BareJid before '@' as written. E.g. Name
        /// "Ann Lee" with BareJid "u1@h" gives ann, lee, ann lee, u1, and Name "Ann" gives ann, u1.
        /// </summary>
        private void SetDisplayNameSplitByWhiteSpace()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_name) || string.IsNullOrWhiteSpace(_bareJid))
                    return;

                List<string> searchableStrings = new List<string>(Name.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                for(int i = 0; i < searchableStrings.Count; i++)
                {
                    searchableStrings[i] = searchableStrings[i].ToLower();
                }
                if (searchableStrings.Count > 1) searchableStrings.Add(Name.ToLower());
                searchableStrings.Add(BareJid.Split('@')[0]);
                // Assigning through the property raises the DisplayNameSplitByWhiteSpace
                // notification.
                DisplayNameSplitByWhiteSpace = searchableStrings.ToArray();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
