/*
 * Backs a UWP QR-code login page with properties that raise change notifications, a static check
 * that parses scanned text as login JSON, and navigation to the profile page. IsMyQRCodeJsonData
 * deserializes in two steps and reports the outcome through its return value and out parameter.
 * GoToProfilePage replaces the application's main page.
 */
using Newtonsoft.Json;
using System;
using Elronia.Managers;
using Elronia.Models.Json;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    class ScanQRLoginViewModel_UWP : BaseViewModel
    {
        private string QRCodeDataProperty;
        private string TitleProperty;
        private string QRCodeJsonDataProperty;
        private bool _isValid;
        private long expireTime;
        private string password;
        private string id;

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
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("ID");
            }
        }
        public long ExpireTime
        {
            get
            {
                return expireTime;
            }
            set
            {
                expireTime = value;
                OnPropertyChanged("ExpireTime");
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
        public string QRCodeData
        {
            get
            {
                return QRCodeDataProperty;
            }
            set
            {
                QRCodeDataProperty = value;
                OnPropertyChanged("QRCodeData");
            }
        }

        public string QRCodeJsonData
        {
            get
            {
                return QRCodeJsonDataProperty;
            }
            set
            {
                QRCodeJsonDataProperty = value;
                OnPropertyChanged("QRCodeJsonData");
            }
        }

        public string Title
        {
            get
            {
                return TitleProperty;
            }
            set
            {
                TitleProperty = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// The constructor sets backing fields directly, so no PropertyChanged is raised for the
        /// initial title or validity. IsValid starts as true.
        /// </summary>
        public ScanQRLoginViewModel_UWP()
        {
            TitleProperty = Resx.AppResources.ScanQRLoginPage_UWP_Title;
            _isValid = true;
            IsBusy = false;
        }

        /// <summary>
        /// First parses the text as UWPLoginQRCode_Result, then parses that object's string form as
        /// UWPLoginQRCode, so success needs that string form to be JSON for the inner type. Any
        /// exception is logged and false is returned with the out value null. This includes JSON
        /// null, which yields a null result whose ToString throws.
        /// </summary>
        public static bool IsMyQRCodeJsonData(string data, out UWPLoginQRCode myLoginQRCodeData)
        {
            myLoginQRCodeData = null;

            try
            {
                UWPLoginQRCode_Result result = JsonConvert.DeserializeObject<UWPLoginQRCode_Result>(data);
                myLoginQRCodeData = JsonConvert.DeserializeObject<UWPLoginQRCode>(result.ToString());

                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ScanQRLoginViewModel_UWP - IsMyQRCodeJsonData " + ex.ToString());
            }

            return false;
        }

        public void GoToProfilePage()
        {
            FriendManager myProfile = FriendManager.Instance;

            // IsBusy is set and cleared around the synchronous navigation call.
            IsBusy = true;
            NavigateForward();
            IsBusy = false;
        }
        private void NavigateForward()
        {
            try
            {
                // The profile page is wrapped in a new NavigationPage and set as MainPage,
                // replacing the whole navigation stack. On platforms other than iOS the bar
                // colours come from hex strings in Strings.
                NavigationPage navPage = new NavigationPage(new Views.MyProfilePage(true, true));
                if (Device.RuntimePlatform != "iOS")
                {
                    navPage.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                    navPage.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                }

                Application.Current.MainPage = navPage;
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the current page stays in place.
                LogManager.Instance.Log("ScanQRLoginViewModel_UWP - NavigateForward ERROR: " + ex.Message);            
            }
        }
    }
}
