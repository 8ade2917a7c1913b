/*
 * Backs a contact-detail screen. The constructor stores the contact and counts incoming and
 * outgoing messages from the local chat room. It then either requests the contact's vCard or
 * starts a background check of whether the contact is an ElroNia user. The five cell-enabled flags
 * raise PropertyChanged so the view can enable or disable its action cells, and the Handle methods
 * run each action, logging failures and showing an error toast. Delete and add change IsFriend and
 * raise UpdateActionSection so the view can rebuild its actions. DidDeleteAndIsElroNiaUser is
 * written by delete and read by a later add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.ViewModels
{
	public class ContactInfoViewModel : BaseViewModel
	{
		#region Member Variables

		/// <summary>
		/// Raised after a delete, after a successful add, and when the background user check
		/// succeeds; in that last case it fires from inside Task.Run, so it may arrive off the main
		/// thread.
		/// </summary>
		public event EventHandler UpdateActionSection;

		/// <summary>
		/// The constructor writes these fields directly so no PropertyChanged fires during
		/// construction; the property setters raise it on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		bool _isProfileCellEnabled;
		bool _isDeleteContactCellEnabled;
		bool _isAddContactCellEnabled;
		bool _isInviteCellEnabled;
		bool _isSendMessageCellEnabled;

		#endregion


		#region Properties

		public ElroniaContact Contact { get; private set; }
		public bool IsFriend { get; set; }
		public bool IsAddressVerified { get; set; }
		public bool IsNavigatedFromChatPage { get; set; }
		public bool IsNavigatedFromGroupChatInfoPage { get; set; }

		/// <summary>
		/// Has no change notification of its own; it is derived from the two counts, which are only
		/// filled in the constructor.
		/// </summary>
		public bool HasChatHistory
		{
			get
			{
				return (ReceivedMessageCount > 0 || SentMessageCount > 0);
			}
		}

		public int ReceivedMessageCount { get; set; }
		public int SentMessageCount { get; set; }
		public string ChatStartDate { get; set; }
		/// <summary>
		/// HandleDeleteContact captures the contact's user status here before deleting, and
		/// HandleAddContact uses it to set IsNotElroniaUser back to false on the re-added record.
		/// </summary>
		public bool DidDeleteAndIsElroNiaUser { get; set; }

		public bool IsProfileCellEnabled
		{
			get
			{
				return _isProfileCellEnabled;
			}
			set
			{
				_isProfileCellEnabled = value;
				OnPropertyChanged(nameof(IsProfileCellEnabled));
			}
		}

		public bool IsDeleteContactCellEnabled
		{
			get
			{
				return _isDeleteContactCellEnabled;
			}
			set
			{
				_isDeleteContactCellEnabled = value;
				OnPropertyChanged(nameof(IsDeleteContactCellEnabled));
			}
		}

		public bool IsAddContactCellEnabled
		{
			get
			{
				return _isAddContactCellEnabled;
			}
			set
			{
				_isAddContactCellEnabled = value;
				OnPropertyChanged(nameof(IsAddContactCellEnabled));
			}
		}

		public bool IsInviteCellEnabled
		{
			get
			{
				return _isInviteCellEnabled;
			}
			set
			{
				_isInviteCellEnabled = value;
				OnPropertyChanged(nameof(IsInviteCellEnabled));
			}
		}

		public bool IsSendMessageCellEnabled
		{
			get
			{
				return _isSendMessageCellEnabled;
			}
			set
			{
				_isSendMessageCellEnabled = value;
				OnPropertyChanged(nameof(IsSendMessageCellEnabled));
			}
		}

		#endregion


		/// <summary>
		/// A chatRoomId of -1, the default, means the room is looked up by the contact's bare JID.
		/// </summary>
		public ContactInfoViewModel(ElroniaContact contact, bool isFriend, bool isNavigatedFromChatPage, 
		                            bool isNavigatedFromGroupChatInfoPage, int chatRoomId = -1, bool isAddressVerified = false)
		{
			Contact = contact;
			IsFriend = isFriend;
			IsAddressVerified = isAddressVerified;
			IsNavigatedFromChatPage = isNavigatedFromChatPage;
			IsNavigatedFromGroupChatInfoPage = isNavigatedFromGroupChatInfoPage;

			ReceivedMessageCount = 0;
			SentMessageCount = 0;
			ChatStartDate = string.Empty;

			_isProfileCellEnabled = true;
			_isDeleteContactCellEnabled = true;
			_isAddContactCellEnabled = true;
            // The invite cell starts disabled for a contact who has already been invited.
            _isInviteCellEnabled = !Contact.HasBeenInvited;
			_isSendMessageCellEnabled = true;

			// Any database failure is swallowed, leaving both counts at 0 and ChatStartDate empty,
			// so HasChatHistory reads false.
			try
			{
				if(chatRoomId == -1)
				{
					ChatRoom chatRoom = App.ElroniaDB.GetChatRoomByJidBare(contact.BareJid);

					if(chatRoom != null)
					{
						chatRoomId = chatRoom.id;
					}
				}

				if(chatRoomId != -1)
				{
					// We set MaxMessageNumber to -1 to get all messages
					IEnumerable<ChatMessage> chatMessages = App.ElroniaDB.GetChatMessagesSortedById(chatRoomId, -1);

					// For example, 10 messages with 3 incoming give ReceivedMessageCount 3 and
					// SentMessageCount 7; the start date comes from the first element of the
					// id-sorted sequence.
					if(chatMessages.Count() > 0)
					{
						ReceivedMessageCount = chatMessages.Where((x) => x.IsIncoming()).Count();
						SentMessageCount = (chatMessages.Count() - ReceivedMessageCount);
						ChatStartDate = TimeStampManager.Instance.GetFormattedTime(chatMessages.ElementAt(0).TimeStamp, false, true);
					}
				}
			}
			catch(Exception) { }

			// For users not reached from the chat page, a vCard is requested and the constructor
			// returns, so the user double-check below is skipped.
			if(contact.IsElroNiaUser && !IsNavigatedFromChatPage)
			{
				App.XmppHelper.RequestVCard(contact.BareJid);
				return;
			}

			// Runs only for friends currently flagged as not being ElroNia users.
			if(IsFriend && contact.IsNotElroniaUser)
			{
				DoubleCheckElroNiaUserStatus();
			}
		}


		/// <summary>
		/// Fire-and-forget: the constructor does not wait for the result, and UpdateActionSection
		/// is raised only on a positive answer.
		/// </summary>
		void DoubleCheckElroNiaUserStatus()
		{
			Task.Run(async () => 
			{
				if(await FriendManager.Instance.IsElroNiaUser(Contact))
				{
					UpdateActionSection?.Invoke(this, null);
				}
			});
		}

		/// <summary>
		/// Runs on the main thread because each setter raises PropertyChanged for bound cells. It
		/// re-enables the profile, delete, add and send-message cells, and disables invite once the
		/// contact has been invited; invite is never re-enabled here.
		/// </summary>
		public void ResetViewCellsDefaultEnabledStatus()
		{
			Device.BeginInvokeOnMainThread(() => 
			{
				if(!IsProfileCellEnabled)
				{
					IsProfileCellEnabled = true;
				}

				if(!IsDeleteContactCellEnabled)
				{
					IsDeleteContactCellEnabled = true;
				}

				if(!IsAddContactCellEnabled)
				{
					IsAddContactCellEnabled = true;
				}

				if(IsInviteCellEnabled && Contact.HasBeenInvited)
				{
					IsInviteCellEnabled = false;
				}

				if(!IsSendMessageCellEnabled)
				{
					IsSendMessageCellEnabled = true;
				}
			});
		}

		#region View Cell Handling

		/// <summary>
		/// Prefers the local avatar file and falls back to the avatar URL with the domain added. On
		/// UWP desktop with no local file it returns without opening anything.
		/// </summary>
		public void HandleViewAvatar()
		{
			try
			{
				string imageFilePath = Contact.AvatarFilePath;

				if(string.IsNullOrWhiteSpace(imageFilePath))
				{
					// Do not allow user to tap on avatar from ContactInfoPage for UWP-Desktop 
					// (unless had been initialized, see conditions below)
					if(Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
					{
						return;
					}

					imageFilePath = Contact.AvatarUrl;

					if(string.IsNullOrWhiteSpace(imageFilePath))
					{
						return;
					}

					imageFilePath = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(imageFilePath);
				}

				switch(Device.RuntimePlatform)
				{
				case Device.Android:
				case Device.iOS:
					DependencyService.Get<Interfaces.ISpecificPlatformFunctions>().OpenImageGallery(null, -1, imageFilePath);
					break;
				case Device.UWP:
					if(Device.Idiom == TargetIdiom.Desktop)
					{
						// The same path and URL serve as both the full and small image.
						ChatImage chatImage = new ChatImage
						{
							ImageFilePath = imageFilePath,
							ImageUrl = Contact.AvatarUrl,
							SmallImageFilePath = imageFilePath,
							SmallImageUrl = Contact.AvatarUrl
						};

						DependencyService.Get<Interfaces.IImageManager>().OpenImage_UWP(chatImage);
					}
					else
					{
						DependencyService.Get<Interfaces.ISpecificPlatformFunctions>().OpenImageGallery(null, -1, imageFilePath);
					}
					break;
				}
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("ContactInfoViewModel - HandleViewAvatar ERROR: " + ex.Message);
				DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
			}
		}

		/// <summary>
		/// Returns true when deletion completes and false after logging and toasting an exception.
		/// </summary>
		public bool HandleDeleteContact()
		{
			try
			{
				// Read before DeleteContact runs, so it reflects the contact as it was before
				// removal.
				DidDeleteAndIsElroNiaUser = !Contact.IsNotElroniaUser;
				FriendManager.Instance.DeleteContact(Contact);
				IsFriend = false;
				UpdateActionSection?.Invoke(this, null);
				DeviceControlManager.Instance.ShowToast(AppResources.ContactWasDeleted, 2);
				return true;
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("ContactInfoPage - HandleDeleteContact ERROR: " + ex.Message);
				DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
			}

			return false;
		}

		/// <summary>
		/// AddContact is always called with isNotElroniaUser true; a result above zero counts as
		/// success. ShowAddContactResultMessage receives the result on both success and failure,
		/// but not after an exception.
		/// </summary>
		public bool HandleAddContact()
		{
			bool didSucceed = false;

			try
			{
				bool isNotElroniaUser = true;
                int result = FriendManager.Instance.AddContact(Contact.MobileNumber, Contact.DisplayName, Contact.Alias, true, true, string.Empty, isNotElroniaUser);

				if(result > 0)
				{
					// Contact is replaced by the stored record for the same phone number, so later
					// actions use the re-added entry.
					Contact = App.ElroniaDB.GetContactByPhone(Contact.MobileNumber);

					// Restores the user flag lost by the add above when the contact was deleted as
					// an ElroNia user, then saves it again.
					if(DidDeleteAndIsElroNiaUser)
					{
						Contact.IsNotElroniaUser = false;
						App.ElroniaDB.AddElroniaContact(Contact, isNotElroniaUser);
					}

					IsFriend = true;
					UpdateActionSection?.Invoke(this, null);
					// Re-checks user status for the newly added contact in the background.
					DoubleCheckElroNiaUserStatus();
					didSucceed = true;
				}

				FriendManager.Instance.ShowAddContactResultMessage(result);
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("ContactInfoViewModel - HandleAddContact ERROR: " + ex.Message);
				DeviceControlManager.Instance.ShowToast(AppResources.Error + ": CIVM-HAC", 2);
			}

			return didSucceed;
		}

		public void HandleInviteToElroNia()
		{
			try
			{
				FriendManager.Instance.InviteContactToElroNia(Contact.MobileNumber);
            }
			catch(Exception ex)
			{
				LogManager.Instance.Log("ContactInfoViewModel - HandleInviteToElroNia ERROR: " + ex.Message);
				DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
			}
		}

		/// <summary>
		/// Opening a chat requires verification, otherwise an alert is shown. Nothing happens when
		/// this screen was reached from a chat page. The two branches clear unread counts the same
		/// way and differ only in how the chat page is pushed.
		/// </summary>
		public void HandleGoToChatPage()
		{
			try
			{
				if(ChatManager.Instance.Verification.IsVerified)
				{
					if(!IsNavigatedFromChatPage)
					{
					    if(IsNavigatedFromGroupChatInfoPage)
					    {
                            // This is called when the user has found someone from chat rooms before, but have never added them as a friend (ChatRoom has IsPeopleNearby = true)
                            ChatRoom chatRoom = ChatManager.Instance.GetOrCreateChatRoomWithContact(Contact);

							if(chatRoom != null)
							{
								if(chatRoom.UnreadMessageCount > 0)
								{
									// Clears unread counts in the tab badge, the push badge and
									// the room together so all three stay in step; for example, 4
									// unread gives the tuple (0, -4) and subtracts 4.
									App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(0, (-1 * chatRoom.UnreadMessageCount)));
									DependencyService.Get<global::Interfaces.PushNotification.IPushNotification>().SubtractFromBadgeCount(chatRoom.UnreadMessageCount);
									ChatManager.Instance.ClearUnreadMessageCount(chatRoom);
								}

								// Do not call Device.BeginInvokeOnMainThread here, use PopToRootThenPush 
								App.PopToRootThenPush(Helpers.ChatPageHelper.CreateChatPage(chatRoom));
							}
					    }
						else
						{
							ChatRoom chatRoom = ChatManager.Instance.GetOrCreateChatRoomWithContact(Contact);

							if(chatRoom != null)
							{
								if(chatRoom.UnreadMessageCount > 0)
								{
									App.TabbedPageHelper.UpdateBadgeCount(new Tuple<int, int>(0, (-1 * chatRoom.UnreadMessageCount)));
									DependencyService.Get<global::Interfaces.PushNotification.IPushNotification>().SubtractFromBadgeCount(chatRoom.UnreadMessageCount);
									ChatManager.Instance.ClearUnreadMessageCount(chatRoom);
								}

								// This path pushes on the main thread onto the current navigation
								// stack, unlike the group-chat-info path, which pops to root
								// first.
								Device.BeginInvokeOnMainThread(async () =>
								{
									await Application.Current.MainPage.Navigation.PushAsync(Helpers.ChatPageHelper.CreateChatPage(chatRoom));
								});
							}
						}
					}
				}

				else
				{
					ChatManager.Instance.Verification.DisplayVerificationAlert();
				}
			}
			catch(Exception ex)
			{
				LogManager.Instance.Log("ContactInfoViewModel - HandleGoToChatPage ERROR: " + ex.Message);
				DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
			}
		}

		#endregion
	}
}
