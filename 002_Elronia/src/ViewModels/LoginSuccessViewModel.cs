/*
 * Supplies the bindable title for the login-success page. It starts from the localized
 * LoginSuccessPageTitle text, and setting Title raises a change notification so the page shows the
 * new text.
 */
using Elronia.Resx;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class LoginSuccessViewModel : BaseViewModel
    {
        #region Fields
        private string TitleProperty;
        #endregion Fields

        #region Constructors
        public LoginSuccessViewModel() : base()
        {
            // Assigned to the field directly, so no change notification fires during construction.
            TitleProperty = AppResources.LoginSuccessPageTitle;
        }
        #endregion Constructors

        #region Properties

        public string Title
        {
            get { return TitleProperty; }
            set
            {
                TitleProperty = value;
                OnPropertyChanged("Title");
            }
        }

        #endregion Properties
    }
}
