/*
 * Starts busy with IsContactListLoaded false and exposes the shared FriendManager instance;
 * nothing here changes these values after construction.
 */
using Elronia.Managers;

namespace Elronia.ViewModels
{
    public class SelectContactViewModel : BaseViewModel
    {
        public bool IsContactListLoaded { get; set; }

        public FriendManager FriendManagerReference { get; private set; }

        public SelectContactViewModel()
        {
            IsBusy = true;
            IsContactListLoaded = false;
            FriendManagerReference = FriendManager.Instance;
        }
    }
}
