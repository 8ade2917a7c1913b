/*
 * Empty view model for the moments page, adding nothing to BaseViewModel.
 */
namespace Elronia.ViewModels
{
    public class MomentsViewModel : BaseViewModel
    {
        #region Constructor

        public MomentsViewModel()
        {

        }

        #endregion
    }
}
