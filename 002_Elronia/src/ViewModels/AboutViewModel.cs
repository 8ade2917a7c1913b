using System;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    /// <summary>
    /// View model for the about page: the app icon and the version the platform reports, the
    /// maker's logo and name, and the copyright lines.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        string _version;

        public AboutViewModel()
        {
            try
            {
                var deviceInformation = DependencyService.Get<IDeviceInformation>();
                if (deviceInformation != null)
                {
                    _version = string.Format(AppResources.AboutVersion, deviceInformation.GetElroNiaVersion());
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("AboutViewModel - Constructor ERROR: " + ex.Message);
            }
        }

        public string Title
        {
            get { return AppResources.AboutPageTitle; }
        }

        /// <summary>
        /// Android resolves the image by its bare name, the other platforms by its path under the
        /// images folder.
        /// </summary>
        public ImageSource ElroNiaIcon
        {
            get { return ImageSource.FromFile(Device.RuntimePlatform == Device.Android ? "icon.png" : "images/icon.png"); }
        }

        /// <summary>
        /// Null when the platform cannot tell the version, which leaves the label empty.
        /// </summary>
        public string Version
        {
            get { return _version; }
        }

        public ImageSource ReasonableIcon
        {
            get { return ImageSource.FromFile(Device.RuntimePlatform == Device.Android ? "reasonable.png" : "images/reasonable.png"); }
        }

        public string Reasonable
        {
            get { return AppResources.AboutReasonable; }
        }

        /// <summary>
        /// The copyright line runs to the current year.
        /// </summary>
        public string Copyright
        {
            get { return string.Format(AppResources.AboutCopyright, DateTime.Now.Year, AppResources.BrandName); }
        }

        public string AllRightsReserved
        {
            get { return AppResources.AllRightsReserved; }
        }
    }
}
