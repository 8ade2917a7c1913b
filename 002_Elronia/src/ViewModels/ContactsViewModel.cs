/*
 * Starts the contacts screen busy and exposes the FriendManager singleton for binding, loading the
 * contact list only if it has never been loaded.
 */
using Acr.UserDialogs;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Views;
using Xamarin.Forms;


namespace Elronia.ViewModels
{
	public class ContactsViewModel : BaseViewModel
	{
		public bool IsContactListLoaded { get; set; }
		public FriendManager FriendManagerReference { get; private set; }

		public ContactsViewModel()
		{
			IsBusy = true;
			IsContactListLoaded = false;
			FriendManagerReference = FriendManager.Instance;

			if(!FriendManager.DidLoadContactListAtLeastOnce)
			{
                FriendManager.Instance.LoadContactList(true, false);
			}
		}
	}
}
