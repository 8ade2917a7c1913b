using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elronia.Helpers.EmailHelpers;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Resx;
using Elronia.Views.EmailViews;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public class LoginViewModel : BaseViewModel
    {
        string username = string.Empty;
        string password = string.Empty;
        INavigation navigation;
        string text = AppResources.SignIn;
        string passwordPlaceHolder = AppResources.Password;
        bool isEnable;
        bool otherLoginNoteIsVisible = true;
        string otherLoginNoteText = string.Empty;
        bool otherLoginLabelIsVisible = false;
        string otherLoginLabelText = string.Empty;
        bool passwrodIsVisble = true;
        bool loginButtonIsVisble = true;
        ObservableCollection<EmailAddressItem> emailAddressList = null;
        bool emailAddressListIsVisible = false;
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
                OnPropertyChanged("Username");
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }
        public string PasswordPlaceholder
        {
            get
            {
                return passwordPlaceHolder;
            }
            set
            {
                passwordPlaceHolder = value;
                OnPropertyChanged("PasswordPlaceholder");
            }
        }
        public bool IsEnabled
        {
            get
            {
                return isEnable;
            }
            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        public string ButtonTextChange
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged("ButtonTextChange");
            }
        }
        public bool LabelLoginNoteIsVisible
        {
            get
            {
                return otherLoginNoteIsVisible;
            }
            set
            {
                otherLoginNoteIsVisible = value;
                OnPropertyChanged("LabelLoginNoteIsVisible");
            }
        }
        public string LabelLoginNoteText
        {
            get
            {
                return otherLoginNoteText;
            }
            set
            {
                otherLoginNoteText = value;
                OnPropertyChanged("LabelLoginNoteText");
            }
        }
        public bool OtherLoginLabelIsVisible
        {
            get
            {
                return otherLoginLabelIsVisible;
            }
            set
            {
                otherLoginLabelIsVisible = value;
                OnPropertyChanged("OtherLoginLabelIsVisible");
            }
        }
        public string OtherLoginLabelText
        {
            get
            {
                return otherLoginLabelText;
            }
            set
            {
                otherLoginLabelText = value;
                OnPropertyChanged("OtherLoginLabelText");
            }
        }
        public ObservableCollection<EmailAddressItem> EmailAddressList
        {
            get
            {
                return emailAddressList;
            }
            set
            {
                emailAddressList = value;
                OnPropertyChanged("EmailAddressList");
            }
        }
        public bool EmailAddressListIsVisible
        {
            get
            {
                return emailAddressListIsVisible;
            }
            set
            {
                emailAddressListIsVisible = value;
                OnPropertyChanged("EmailAddressListIsVisible");
            }
        }
        public bool PasswordIsVisible
        {
            get
            {
                return passwrodIsVisble;
            }
            set
            {
                passwrodIsVisble = value;
                OnPropertyChanged("PasswordIsVisible");
            }
        }
        public bool LoginButtonIsVisible
        {
            get
            {
                return loginButtonIsVisble;
            }
            set
            {
                loginButtonIsVisble = value;
                OnPropertyChanged("LoginButtonIsVisible");
            }
        }
        public LoginViewModel(INavigation navigation)
        {
            this.navigation = navigation;
        }
        public void CheckEmailAddressAndPassword()
        {

            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                username = username.Trim().Replace(" ", "");
                bool isRegExp = EmailManager.Instance.IsEmailValid(username);
                if (isRegExp==false)
                {
                    IsEnabled = false;
                    return;
                }
                else
                    IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }
        }

        public void EmailChanged()
        {
            try
            {
                string trimEmailString = username.Trim();
                trimEmailString = trimEmailString.Replace(" ", "");
                if (!string.IsNullOrWhiteSpace(username))
                {
                    if (EmailManager.Instance.IsEmailValid(trimEmailString))
                    {
                        var emailDomain = Utils.Instance.GetEmailType(username);
                        if (Utils.Instance.IsQQEmail(emailDomain))
                        {
                            passwordPlaceHolder = AppResources.PasswordOrAuthCode;

                            otherLoginNoteIsVisible = true;
                            otherLoginNoteText = AppResources.QQLoginNote;
                            otherLoginLabelIsVisible = true;
                            otherLoginLabelText = AppResources.GetAuthCodeLogin;
                        }
                        else if (Utils.Instance.IsNesteaseEmail(emailDomain))
                        {
                            passwordPlaceHolder = AppResources.AuthorizationCode;
                            otherLoginNoteIsVisible = true;
                            otherLoginNoteText = AppResources.WangYiEmailLoginNote;
                            otherLoginLabelIsVisible = true;
                            otherLoginLabelText = AppResources.SetAuthorizationCode;
                        }
                        else
                        {
                            passwordPlaceHolder = AppResources.Password;
                            otherLoginNoteIsVisible = false;
                            otherLoginNoteText = string.Empty;
                            otherLoginLabelIsVisible = false;
                            otherLoginLabelText = string.Empty;
                        }

                    }
                    else
                    {
                        passwordPlaceHolder = AppResources.Password;
                        otherLoginNoteIsVisible = false;
                        otherLoginNoteText = string.Empty;
                        otherLoginLabelIsVisible = false;
                        otherLoginLabelText = string.Empty;
                    }
                }
                else
                {
                    passwordPlaceHolder = AppResources.Password;
                    otherLoginNoteIsVisible = false;
                    otherLoginNoteText = string.Empty;
                    otherLoginLabelIsVisible = false;
                    otherLoginLabelText = string.Empty;
                }

                LabelLoginNoteIsVisible = otherLoginNoteIsVisible;
                LabelLoginNoteText = otherLoginNoteText;
                OtherLoginLabelIsVisible = otherLoginLabelIsVisible;
                OtherLoginLabelText = otherLoginLabelText;
                PasswordPlaceholder = passwordPlaceHolder;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginViewModel EmailChanged Error:" + ex.ToString());
            }
        }
        public void FilterEmailAddressList(string emailName)
        {
            try
            {
                List<EmailAddressItem> result = new List<EmailAddressItem>();
                string emailDomain = Utils.Instance.GetEmailType(emailName);
                var emailDomainList = Utils.Instance.EmailDomainList();
                if (emailDomain == null || string.IsNullOrWhiteSpace(emailDomain))
                {
                    foreach (var item in emailDomainList)
                    {
                        result.Add(new EmailAddressItem()
                        {
                            EmailAddress = emailName + item
                        });
                    }
                }
                else
                {
                    var name = Utils.Instance.GetEmailAddressName(emailName);
                    foreach (var item in emailDomainList)
                    {
                        if (item.IndexOf(emailDomain, 0) >= 0 && name + "@" + item != emailName)
                        {
                            result.Add(new EmailAddressItem()
                            {
                                EmailAddress = name + "@" + item
                            });
                        }
                    }
                }

                if (result.Count > 0)
                {
#if DEBUG
                    foreach (var item in result)
                    {
                        Console.WriteLine("item.EmailAddress " + item.EmailAddress);
                    }
#endif
                    EmailAddressList = new ObservableCollection<EmailAddressItem>(result);
                    EmailAddressListIsVisible = true;
                    PasswordIsVisible = false;
                    LoginButtonIsVisible = false;
                }
                else
                {
                    EmailAddressListIsVisible = false;
                    PasswordIsVisible = true;
                    LoginButtonIsVisible = true;
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginViewModel FilterEmailAddressList Error:" + ex.ToString());
            }
        }
        public void FomattedEmailDomain()
        {
            try
            {
                string formatEmailAddress = username.Trim();
                formatEmailAddress = formatEmailAddress.Replace(" ", "");
                if (!string.IsNullOrEmpty(formatEmailAddress))
                {
                    if (formatEmailAddress.IndexOf("@") < 0)
                    {
                        EmailAddressListIsVisible = false;
                        PasswordIsVisible = true;
                        LoginButtonIsVisible = true;
                    }
                    else
                    {
                        FilterEmailAddressList(username);
                        EmailChanged();
                    }
                }
                else
                {
                    EmailAddressListIsVisible = false;
                    LoginButtonIsVisible = true;
                    PasswordIsVisible = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("LoginViewModel FomattedEmailDomain Error:" + ex.ToString());
            }

        }
        public async System.Threading.Tasks.Task OtherLoginEvent()
        {
            try
            {
                var emailDomain = Utils.Instance.GetEmailType(username);
                if (Utils.Instance.IsQQEmail(emailDomain))
                {
                    CredentialViewModel.CurrentMailBoxUser = new MailBoxUser()
                    {
                        Username = username.Trim()
                    };
                    await navigation.PushAsync(new QQEmailLoginPage()
                    {
                        Title = AppResources.GetAuthorizationCode
                    });
                }
                if (Utils.Instance.IsNesteaseEmail(emailDomain))
                {
                    await navigation.PushAsync(new LoginHelpWangYiPage(emailDomain)
                    {
                        Title = AppResources.LoginHelp
                    });
                }

            }
            catch (Exception)
            {
            }
        }

    }

    public class EmailAddressItem:BaseViewModel
    {
        string emailAddress;
        public string EmailAddress
        {
            get
            {
                return emailAddress;
            }
            set
            {
                emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

    }
}
