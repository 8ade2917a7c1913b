/*
 * Runs an email search over stored messages and exposes the result list, spinner, note and footer
 * state for binding. The search text and, on Android, the search category come from static
 * SearchTabMarkVM fields. The constructor fixes the category once through GetTitle and binds the
 * reload command to filter with it. FilterEmailMessage loads the current user's messages through
 * LoadEmails, filters and sorts them on a worker thread, then pushes the result back to the
 * bindings on the main thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Helpers.EmailHelpers;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public class SearchEmailShowViewModel : BaseViewModel
    {
        bool reLoadIsVisible;
        bool indicatorIsVisible;
        bool noteTextIsVisible;
        string noteText;
        bool emailListIsVisible;
        /// <summary>
        /// Working collection: LoadEmails and the filter step reassign this field directly, without
        /// notification; only the EmailSourcesBinding setter tells the view.
        /// </summary>
        ObservableCollection<EmailMessage> emailSources;
        bool footerIndicatorIsVisible;
        bool footerIndicatorIsRunning;
        string footerLabelText;

        /// <summary>
        /// Built in the constructor to rerun the filter with the category captured there.
        /// </summary>
        Command ReloadClickBinding { get; set; }
        public bool ReLoadVisibleBinding
        {
            get
            {
                return reLoadIsVisible;
            }
            set
            {
                reLoadIsVisible = value;
                OnPropertyChanged("ReLoadVisibleBinding");
            }
        }
        public bool IndicatorVisibleBinding
        {
            get
            {
                return indicatorIsVisible;
            }
            set
            {
                indicatorIsVisible = value;
                OnPropertyChanged("IndicatorVisibleBinding");
            }
        }
        public bool NoteVisibleBinding
        {
            get
            {
                return noteTextIsVisible;
            }
            set
            {
                noteTextIsVisible = value;
                OnPropertyChanged("NoteVisibleBinding");
            }
        }
        public string NoteTextBinding
        {
            get
            {
                return noteText;
            }
            set
            {
                noteText = value;
                OnPropertyChanged("NoteTextBinding");
            }
        }
        public ObservableCollection<EmailMessage> EmailSourcesBinding
        {
            get
            {
                return emailSources;
            }
            set
            {
                emailSources = value;
                // Every assignment also resets the footer to the load-all text and raises its
                // notification, so a caller that wants another footer must set
                // FooterNoteTextBinding after this property.
                footerLabelText = Resx.AppResources.LoadAllEmail;
                FooterNoteTextBinding = footerLabelText;
                OnPropertyChanged("EmailSourcesBinding");
            }
        }
        public bool EmailListVisibleBinding
        {
            get
            {
                return emailListIsVisible;
            }
            set
            {
                emailListIsVisible = value;
                OnPropertyChanged("EmailListVisibleBinding");
            }
        }
        public bool FooterIndicatorVisibleBinding
        {
            get
            {
                return footerIndicatorIsVisible;
            }
            set
            {
                footerIndicatorIsVisible = value;
                OnPropertyChanged("FooterIndicatorVisibleBinding");
            }
        }
        public bool FooterIndicatorRunningBinding
        {
            get
            {
                return footerIndicatorIsRunning;
            }
            set
            {
                footerIndicatorIsRunning = value;
                OnPropertyChanged("FooterIndicatorRunningBinding");
            }
        }
        public string FooterNoteTextBinding
        {
            get
            {
                return footerLabelText;
            }
            set
            {
                footerLabelText = value;
                OnPropertyChanged("FooterNoteTextBinding");
            }
        }

        private string _searchEmailKind;
        /// <summary>
        /// On iOS, GetTitle returns this value as the search category.
        /// </summary>
        public string SearchEmailKind
        {
            get
            {
                return _searchEmailKind;
            }
            set
            {
                _searchEmailKind = value;
                OnPropertyChanged("SearchEmailKind");
            }
        }
        public SearchEmailShowViewModel()
        {
            // The fields are assigned first so the getters return non-null values even if the try
            // block below throws.
            noteText = "";
            emailSources = new ObservableCollection<EmailMessage>();
            footerLabelText = "";
            // Set before GetTitle runs, which on iOS reads SearchEmailKind, so on iOS the category
            // is the all-fields label at construction.
            _searchEmailKind = Resx.AppResources.SearchEmailAll;

            string title = "";
            try
            {
                title = this.GetTitle();
                SearchEmailKind = Resx.AppResources.SearchEmailAll;

                // The lambda captures the title computed once here; a later change to SearchTab or
                // SearchEmailKind does not affect reloads from this command.
                ReloadClickBinding = new Command(() =>
                {
                    FilterEmailMessage(title);
                });

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchEmailShowViewModel constructor Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Picks the search category by platform: Android reads the static
        /// SearchTabMarkVM.SearchTab, iOS reads SearchEmailKind, and any other platform gets the
        /// all-fields label; an exception is logged and yields an empty string.
        /// </summary>
        public string GetTitle()
        {
            try
            {
                string title = Resx.AppResources.SearchEmailAll;

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    title = SearchTabMarkVM.SearchTab;
                }
                else if (Device.RuntimePlatform.Equals("iOS"))
                {
                    title = SearchEmailKind;
                }
                return title;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchEmailShowViewModel GetTitle Error:" + ex.ToString());
                return "";
            }
        }
        /// <summary>
        /// Reads the current user's messages in CredentialViewModel.CurrentFolder into the
        /// emailSources field without notifying the view; if CurrentMailBoxUser or CurrentFolder is
        /// null, the exception is logged and the previous collection stays.
        /// </summary>
        public void LoadEmails()
        {
            try
            {
                var chatFolder = App.ElroniaDB.GetEmailFolder(CredentialViewModel.CurrentMailBoxUser.id, "INBOX");
                var emailMsgCollection = App.ElroniaDB.GetAllEmailsViaFolder(CredentialViewModel.CurrentMailBoxUser.id, CredentialViewModel.CurrentFolder.id);
                emailSources = new ObservableCollection<EmailMessage>(emailMsgCollection);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchEmailShowViewModel LoadEmails Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Shows the spinner and hides the list first, then either clears the results when
        /// SearchTabMarkVM.SearchText is empty or loads and filters messages; non-empty results
        /// finish asynchronously, so the method returns before the list is updated.
        /// </summary>
        public void FilterEmailMessage(string title)
        {
            try
            {
                IndicatorVisibleBinding = true;
                EmailListVisibleBinding = false;
                string filterValue = SearchTabMarkVM.SearchText;
                if (!string.IsNullOrEmpty(filterValue))
                {
                    LoadEmails();
                    if (emailSources.Count > 0)
                    {
                        // Filtering runs on a worker thread, which reassigns emailSources there;
                        // the UI updates are handed back to the main thread below, since bound
                        // properties must change on the UI thread.
                        Task.Run(new Action(() =>
                        {
                            // The lowered copy also becomes each item's SpinnerSearchString below;
                            // the matching itself ignores case through OrdinalIgnoreCase either
                            // way.
                            filterValue = filterValue.ToLower();
                            // The category decides which fields must contain the search text: the
                            // all-fields label checks Subject, To and From, and each of the others
                            // checks one field. Matches sort by descending Index, e.g. Index 3, 7,
                            // 5 comes out 7, 5, 3. If title equals none of the four labels, the
                            // loaded list passes through unfiltered and unsorted.
                            if (title == Resx.AppResources.SearchEmailAll)
                                emailSources = new ObservableCollection<EmailMessage>(emailSources
                                                                    .Where(email => email.Subject.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    || email.To.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    || email.From.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    ).OrderByDescending(item => item.Index)
                                                                   );
                            else if (title == Resx.AppResources.SearchEmailRecipient)
                                emailSources = new ObservableCollection<EmailMessage>(emailSources
                                                                    .Where(email => email.To.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    ).OrderByDescending(item => item.Index)
                                                                   );
                            else if (title == Resx.AppResources.SearchEmailSender)
                                emailSources = new ObservableCollection<EmailMessage>(emailSources
                                                                    .Where(email => email.From.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    ).OrderByDescending(item => item.Index)
                                                                   );
                            else if (title == Resx.AppResources.SearchEmailSubject)
                                emailSources = new ObservableCollection<EmailMessage>(emailSources
                                                                    .Where(email => email.Subject.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    ).OrderByDescending(item => item.Index)
                                                                   );

                            //for spinner search
                            var tempCollections = new ObservableCollection<EmailMessage>();
                            // The filtered list is passed to Utils.Instance.ConvertHtmlToText, and
                            // the items that call returns are what the view receives.
                            tempCollections = new ObservableCollection<EmailMessage>(Utils.Instance.ConvertHtmlToText(emailSources.ToList<EmailMessage>()));
                            foreach (var item in tempCollections)
                            {
                                // Tags each item with the lowercased search text, e.g. "Bob"
                                // becomes "bob".
                                item.SpinnerSearchString = filterValue;
                            }

                            // The list is shown and the spinner hidden together; the footer is set
                            // after EmailSourcesBinding, so it is the last footer value written.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                EmailListVisibleBinding = true;
                                IndicatorVisibleBinding = false; ;
                                EmailSourcesBinding = tempCollections;
                                FooterNoteTextBinding = Resx.AppResources.LoadAllEmail;
                            });
                        }));
                    }
                    else
                    {
                        // Reached when the loaded collection is empty; the spinner turns off while
                        // the list stays hidden, as set at the top.
                        if (emailSources.Count == 0)
                        {
                            footerLabelText = Resx.AppResources.NoMatchEmails;
                            IndicatorVisibleBinding = false;
                            EmailSourcesBinding = new ObservableCollection<EmailMessage>();
                            FooterNoteTextBinding = footerLabelText;
                        }
                    }

                }
                else
                {
                    // Empty search text: the spinner turns off and an empty list is bound, with no
                    // read from the database.
                    footerLabelText = string.Empty;
                    IndicatorVisibleBinding = false;
                    EmailSourcesBinding = new ObservableCollection<EmailMessage>();
                    FooterNoteTextBinding = footerLabelText;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SearchEmailShowViewModel filterEmailMessage Error" + ex.ToString());
            }
        }
    }

}
