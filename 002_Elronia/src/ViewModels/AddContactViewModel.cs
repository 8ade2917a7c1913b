using System;
using System.Linq;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Templates;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// Adds a contact by name and phone number (country code and number, checked by the phone
    /// entry template) through FriendManager, then shows the contact.
    /// </summary>
    public class AddContactViewModel : BaseViewModel
    {
        string _displayName = string.Empty;
        string _countryCode = string.Empty;
        string _phoneNumber = string.Empty;
        bool _isAddButtonEnabled = true;

        /// <summary>The country picker and number entry; they bind to CountryCode and PhoneNumber.</summary>
        public PhoneNumberEntryTemplate PhoneEntryTemplate { get; private set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                _countryCode = value;
                OnPropertyChanged(nameof(CountryCode));
            }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public bool IsAddButtonEnabled
        {
            get { return _isAddButtonEnabled; }
            set
            {
                _isAddButtonEnabled = value;
                OnPropertyChanged(nameof(IsAddButtonEnabled));
            }
        }

        /// <summary>The number as the contact is stored under it, e.g. 85212345678.</summary>
        public string FullPhoneNumber { get { return (CountryCode ?? string.Empty) + (PhoneNumber ?? string.Empty); } }

        public AddContactViewModel()
        {
            PhoneEntryTemplate = new PhoneNumberEntryTemplate();

            // The user's own country is the likeliest one.
            try
            {
                if (App.User != null && !string.IsNullOrWhiteSpace(App.User.CountryCode))
                {
                    _countryCode = App.User.CountryCode;
                    PhoneEntryTemplate.CountryPicker.LabelText = PhoneEntryTemplate.CountryCodeHelper.GetCountryNameFromCode(int.Parse(App.User.CountryCode));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AddContactViewModel - Constructor ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// The new contact's id, or FriendManager's ADD_CONTACT_INVALID_NUMBER,
        /// ADD_CONTACT_ALREADY_ADDED or ADD_CONTACT_ERROR.
        /// </summary>
        public int AddContact()
        {
            return FriendManager.Instance.AddContact(FullPhoneNumber, (DisplayName ?? string.Empty).Trim(), (DisplayName ?? string.Empty).Trim(), true, true, string.Empty, true);
        }

        /// <summary>Opens the contact that has this number (just added or added before).</summary>
        public async void ShowContactInfoPage()
        {
            try
            {
                string mobileNumber = Utils.TryToAddCountryCode(FullPhoneNumber);
                ElroniaContact contact = FriendManager.Instance.ContactList.Where(x => x.MobileNumber == mobileNumber || x.MobileNumber == FullPhoneNumber).FirstOrDefault()
                                         ?? App.ElroniaDB.GetContactByPhone(mobileNumber);
                if (contact == null)
                {
                    return;
                }

                IsNavigatingForward = true;
                await Application.Current.MainPage.Navigation.PushAsync(new Views.ContactInfoPage(contact, true, false, false));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AddContactViewModel - ShowContactInfoPage ERROR: " + ex.Message);
            }
            finally
            {
                IsNavigatingForward = false;
            }
        }
    }
}
