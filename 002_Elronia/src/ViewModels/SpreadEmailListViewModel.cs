using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Models.Json;
using Elronia.Resx;
using Elronia.Templates;
using Newtonsoft.Json;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The "Email" room: the Spread newsletters that reached the user's verified address, newest
    /// first, each from the e-mail message that announced it (its body is the campaign record).
    /// Older ones are added when the end of the list is reached.
    /// </summary>
    public class SpreadEmailListViewModel : BaseViewModel
    {
        /// <summary>Newsletters shown at first and added each time the end of the list is reached.</summary>
        public const int EMAILS_PER_PAGE = 20;

        readonly ChatRoom _chatRoom;
        readonly ObservableCollection<EmailItemTemplate> _emailCollection = new ObservableCollection<EmailItemTemplate>();
        ChatMessage _lastLoadedEmail;
        bool _didLoadAllEmails;

        string _title;
        string _subtitle = " ";
        string _footerText = string.Empty;
        string _email;
        int _unreadEmailCount;
        bool _areEmailsRefreshing;

        public ObservableCollection<EmailItemTemplate> EmailCollection { get { return _emailCollection; } }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set { _subtitle = value; OnPropertyChanged(nameof(Subtitle)); }
        }

        public bool HasLargeTitle { get { return false; } }

        public string FooterText
        {
            get { return _footerText; }
            set { _footerText = value; OnPropertyChanged(nameof(FooterText)); }
        }

        /// <summary>The address the newsletters go to (the set-email row edits it).</summary>
        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged(nameof(Email)); }
        }

        public int UnreadEmailCount
        {
            get { return _unreadEmailCount; }
            set
            {
                // Clamped so the title never shows a negative count; setting it also rebuilds
                // Title.
                _unreadEmailCount = Math.Max(0, value);
                OnPropertyChanged(nameof(UnreadEmailCount));
                UpdateTitle();
            }
        }

        public bool AreEmailsRefreshing
        {
            get { return _areEmailsRefreshing; }
            set { _areEmailsRefreshing = value; OnPropertyChanged(nameof(AreEmailsRefreshing)); }
        }

        public SpreadEmailListViewModel(ChatRoom chatRoom)
        {
            _chatRoom = chatRoom;
            _email = App.User.Email;
            UpdateTitle();
        }

        /// <summary>The newest newsletters.</summary>
        public void LoadEmails()
        {
            try
            {
                IsBusy = true;
                AreEmailsRefreshing = true;
                // Cleared before the query, so a failed reload leaves an empty list with
                // _lastLoadedEmail null, which keeps LoadOlderEmails from paging until a load
                // succeeds.
                _emailCollection.Clear();
                _lastLoadedEmail = null;

                // Newest first by the numeric value of TimeStamp; a stamp that does not parse
                // counts as 0 and sorts last.
                List<ChatMessage> emails = App.ElroniaDB.GetEmails()
                    .OrderByDescending(x => double.TryParse(x.TimeStamp, out double t) ? t : 0)
                    .Take(EMAILS_PER_PAGE)
                    .ToList();
                AddEmails(emails);
                // A short page means nothing older remains. The count is of messages read, not
                // items shown, so bodies that AddEmails leaves out do not end paging early. A page
                // of exactly 20 leaves one more call, which returns none.
                _didLoadAllEmails = emails.Count < EMAILS_PER_PAGE;
                // Counted over every stored newsletter, not only the page shown.
                UnreadEmailCount = App.ElroniaDB.GetEmails().Count(x => !x.HasBeenRead);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SpreadEmailListViewModel - LoadEmails ERROR: " + ex.ToString());
            }
            finally
            {
                UpdateFooterText();
                AreEmailsRefreshing = false;
                IsBusy = false;
            }
        }

        /// <summary>The page of newsletters older than the last one shown.</summary>
        public void LoadOlderEmails()
        {
            if (IsBusy || _didLoadAllEmails || _lastLoadedEmail == null)
            {
                return;
            }

            try
            {
                IsBusy = true;
                List<ChatMessage> olderEmails = App.ElroniaDB.GetOlderEmails(EMAILS_PER_PAGE, _lastLoadedEmail).ToList();
                AddEmails(olderEmails);
                _didLoadAllEmails = olderEmails.Count < EMAILS_PER_PAGE;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SpreadEmailListViewModel - LoadOlderEmails ERROR: " + ex.ToString());
            }
            finally
            {
                UpdateFooterText();
                IsBusy = false;
            }
        }

        public void UpdateTitle()
        {
            string name = _chatRoom == null || string.IsNullOrWhiteSpace(_chatRoom.RoomName) ? AppResources.Email : _chatRoom.RoomName;
            Title = _unreadEmailCount > 0 ? name + " (" + _unreadEmailCount + ")" : name;
        }

        /// <summary>The address the newsletters go to, or what it still needs.</summary>
        public void UpdateSubtitle()
        {
            if (string.IsNullOrWhiteSpace(App.User.Email))
            {
                Subtitle = AppResources.EmailNotSet;
            }
            else if (!App.User.IsEmailVerified)
            {
                Subtitle = App.User.Email + " - " + AppResources.EmailNotVerified;
            }
            else
            {
                Subtitle = App.User.Email;
            }
        }

        /// <summary>
        /// Newest first; a message whose body is not a campaign record is left out.
        /// </summary>
        void AddEmails(IEnumerable<ChatMessage> emails)
        {
            foreach (ChatMessage email in emails)
            {
                // Taken before parsing, so the next page starts after this message even when its
                // body is not a campaign record and it is left out.
                _lastLoadedEmail = email;
                Email_Result emailResult = null;
                try
                {
                    // A null body would make DeserializeObject throw ArgumentNullException, which
                    // the JsonException catch does not take; an empty body gives no record and is
                    // skipped.
                    emailResult = JsonConvert.DeserializeObject<Email_Result>(email.Message ?? string.Empty);
                }
                catch (JsonException ex)
                {
                    // Only JSON errors are caught per message; any other exception ends this call,
                    // and the caller logs it.
                    LogManager.Instance.Log("SpreadEmailListViewModel - not a campaign record: " + ex.Message);
                }
                if (emailResult != null)
                {
                    _emailCollection.Add(new EmailItemTemplate { Message = email, EmailResult = emailResult });
                }
            }
        }

        void UpdateFooterText()
        {
            FooterText = _emailCollection.Count == 0 ? AppResources.NoContent : AppResources.Total + ": " + _emailCollection.Count;
        }
    }
}
