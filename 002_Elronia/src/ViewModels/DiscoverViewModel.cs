/*
 * Builds the Discover screen's fixed list of three items, each carrying a Command that pushes its
 * page on the main thread. Taps reach the matching command through ExecuteItemCommand. The
 * constructor builds the list first and then subscribes to GroupChatManager's PropertyChanged, so
 * it can keep a people-nearby chat item's on or off state in step with the chatting flag.
 * IsListEnabled starts true and can be set back to true by handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Views;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
    public class DiscoverViewModel : BaseViewModel
    {
        #region Member Variables

        /// <summary>
        /// Filled directly by InitializeDiscoverItems so no PropertyChanged fires during
        /// construction; assigning through DiscoverItems raises it.
        /// </summary>
        ObservableCollection<DiscoverItem> _discoverItems;
		bool _isListEnabled;

        #endregion


        #region Properties

        public ObservableCollection<DiscoverItem> DiscoverItems
        {
            get
            {
                return _discoverItems;
            }
            set
            {
                _discoverItems = value;
                OnPropertyChanged(nameof(DiscoverItems));
            }
        }

		public bool IsListEnabled
		{
			get
			{
				return _isListEnabled;
			}
			set
			{
				_isListEnabled = value;
				OnPropertyChanged(nameof(IsListEnabled));
			}
		}

		#endregion


		public DiscoverViewModel()
        {
			_isListEnabled = true;

			InitializeDiscoverItems();
		    GroupChatManager.Instance.PropertyChanged += HandleGroupChatManagerPropertyChanged;
		}

		/// <summary>
		/// A tapped item that is null or not a DiscoverItem throws on the cast; the exception is
		/// logged and not rethrown.
		/// </summary>
		public void ExecuteItemCommand(ItemTappedEventArgs e)
		{
			try
			{
				DiscoverItem discoverItem = (DiscoverItem)e.Item;
				discoverItem.TappedCommand.Execute(null);
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("DiscoverViewModel - HandleListItemTapped ERROR: " + ex.Message);
			}
		}

		void InitializeDiscoverItems()
		{
			try
			{
				ImageSource peopleNearbyIcon = null;
				ImageSource connectWithPeopleIcon = null;
                ImageSource reccommendationIcon = null;

				// Icons are loaded only on Android; on other platforms each item keeps a null
				// IconImageSource.
				if(Device.RuntimePlatform == Device.Android)
				{
                    // In case I place things here for android later, the file must be added for all platforms
					peopleNearbyIcon = ImageSource.FromFile("peoplenearby.png");
                    connectWithPeopleIcon = ImageSource.FromFile("connectwithpeople.png");
                    reccommendationIcon = ImageSource.FromFile("mutualfriends.png");
				}

				// If an exception occurs partway, the collection keeps whichever items were added
				// before it.
				_discoverItems = new ObservableCollection<DiscoverItem>();

				_discoverItems.Add(new DiscoverItem 
				{ 
					Title = AppResources.Neighbourhood, 
					Description = AppResources.PeopleNearby, 
					IconImageSource = peopleNearbyIcon,
					TappedCommand = new Command(HandlePeopleNearbyTapped)
				});

				_discoverItems.Add(new DiscoverItem 
				{ 
					Title = AppResources.ConnectWithPeople, 
					Description = AppResources.ConnectWithPeopleDescription, 
					IconImageSource = connectWithPeopleIcon,
					TappedCommand = new Command(HandleConnectWithPeopleTapped)
				});

				_discoverItems.Add(new DiscoverItem 
				{ 
					Title = AppResources.RecommendedFriendsTitle, 
					Description = AppResources.RecommendedFriendsDescription, 
					IconImageSource = reccommendationIcon,
					TappedCommand = new Command(HandlePeopleYouMayKnowTapped)
				});
            }
			catch(Exception ex)
			{
				LogManager.Instance.Log("DiscoverViewModel - InitializeDiscoverItems ERROR: " + ex.Message);
			}
		}

		#region Handlers

        void HandleMomentsTapped()
        {
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await Application.Current.MainPage.Navigation.PushAsync(new MomentsPage());
				}
				catch(Exception) {}
			});
        }

		void HandlePublicChatTapped()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					bool didSucceed = await GroupChatManager.Instance.StartChattingWithPeopleNearby();

					if(didSucceed)
					{
						ChatRoom chatRoom = ChatManager.Instance.ChatRooms.Where((x) => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault();

						if(chatRoom != null)
						{
							await Application.Current.MainPage.Navigation.PushAsync(Helpers.ChatPageHelper.CreateChatPage(chatRoom));
						}
						else
						{
							IsListEnabled = true;
						}
					}
					else
					{
						IsListEnabled = true;
					}
				}
				catch(Exception) {}
			});
		}

		/// <summary>
		/// Pushes a new page on the main thread; navigation exceptions are swallowed without
		/// logging.
		/// </summary>
		void HandlePeopleNearbyTapped()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await Application.Current.MainPage.Navigation.PushAsync(new PeopleNearbyPage());
				}
				catch(Exception) { }
			});
		}

		void HandleConnectWithPeopleTapped()
		{
			Device.BeginInvokeOnMainThread(async () => 
			{
				try
				{
					await Application.Current.MainPage.Navigation.PushAsync(new ConnectWithPeoplePage());
				}
				catch(Exception) { }
			});
		}

		void HandlePeopleYouMayKnowTapped()
        {
			Device.BeginInvokeOnMainThread(async () => 
			{
				try
				{
					await Application.Current.MainPage.Navigation.PushAsync(new RecommendedContactsPage());
				}
				catch(Exception) { }
			});
        }

		void HandleHelpTapped()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					IsListEnabled = true;
				}
				catch(Exception ex)
				{
					LogManager.Instance.Log("DiscoverViewModel - HandleHelpTapped ERROR: " + ex.Message);
				}
			});
		}

		/// <summary>
		/// Reacts only to the property name IsChattingWithPeopleNearby, matched as a string. It
		/// looks up an item by its localized title and changes state only when it differs from the
		/// manager's flag, so repeated notifications do not call TurnOn or TurnOff twice.
		/// </summary>
		void HandleGroupChatManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if(e.PropertyName == "IsChattingWithPeopleNearby")
				{
					var result = _discoverItems.Where<DiscoverItem>((x) => x.Title == AppResources.ChatNearbyTitle).FirstOrDefault();

					if(result != null)
					{
                        if(!GroupChatManager.Instance.IsChattingWithPeopleNearby && result.State == DiscoverItemState.On)
                        {
                            result.TurnOff();
                        }
                        else if(GroupChatManager.Instance.IsChattingWithPeopleNearby && result.State == DiscoverItemState.Off)
                        {
                            result.TurnOn();
                        }
					}
				}
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("DiscoverViewModel - HandleGroupChatManagerPropertyChanged ERROR: " + ex.Message);
			}
		}

		#endregion
	}
}
