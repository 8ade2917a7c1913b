/*
 * Applies incoming vCard data to the signed-in user, to contacts and to chat rooms, and builds
 * avatar URLs and cached image sources. For another user, HandleVCardReceived finds the contact
 * and the chat room with the same bare JID and passes them to one of three update methods that
 * share the same rules. Blank names or bios never clear a stored value, and an avatar counts as
 * changed when the vCard's save timestamp string differs from the stored one. A new image is
 * downloaded through IImageManager before old local files are deleted, changed records are written
 * back through App.ElroniaDB, and errors are logged rather than thrown.
 */
using System;
using System.Linq;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;

namespace Elronia.Helpers
{
    public class XmppVCardHelper
    {
        /// <summary>
        /// Unlike the contact updaters, name and bio are copied here whenever they differ, so a
        /// blank bio clears the local one. The user record is saved once at the end, and only if
        /// something changed.
        /// </summary>
        public static void HandleOwnVCardReceived(string bareJid, string displayName, string avatarUrl, string lastActivityUtc, string lastAvatarSaveUtc, string bio)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    // Sunucuda öyle bir kullanıcı olduğunu bulamadık (olmamış da olabilir)
                    // Bunun için kendi bilgilerimizi yayınlıyoruz
                    App.XmppHelper.PublishVCard(App.User.AvatarUrl, App.User.DisplayName, App.User.Email, App.User.Bio);
                }
                else
                {
                    bool isUpdateNeeded = false;

                    if (App.User.DisplayName != displayName)
                    {
                        App.User.DisplayName = displayName;
                        isUpdateNeeded = true;
                    }
                    if (App.User.Bio != bio)
                    {
                        App.User.Bio = bio;
                        isUpdateNeeded = true;
                    }

                    // A differing save timestamp decides whether the avatar is touched at all; a
                    // blank URL then means clearing, and a non-blank one means downloading.
                    if (App.User.LastAvatarSaveTimeStampUtc != lastAvatarSaveUtc)
                    {
                        // Sunucudaki avatar silinmiş
                        if (string.IsNullOrWhiteSpace(avatarUrl))
                        {
                            App.User.AvatarFilePath = "";
                            App.User.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                            isUpdateNeeded = true;
                        }
                        else
                        {
                            // Sunucuda alınan update daha yeni
                            // Yeni avatar'ı indirip yerele kaydediyoruz
                            string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                            // The timestamp is stored only after a successful download, so a
                            // failed download keeps the old timestamp and the next vCard tries
                            // again.
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                App.User.AvatarFilePath = result;
                                App.User.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                                isUpdateNeeded = true;
                            }
                        }
                    }

                    if (isUpdateNeeded)
                    {
                        App.ElroniaDB.AddUser(App.User);
                    }
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XMPPVCardHelper - HandleOwnVCardReceived ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// IQ'dan gelen verilere bakarak gerekli güncellemeleri yapar.
        /// 
        /// Contact ve ChatRoom arasında eşleşen bir bareJid varsa (işlevsel bir ikili)
        /// UpdateContactAndChatRoom çağrılır.
        /// Eğer eşleşme eksik ise
        /// sadece Contact ile ilgili güncelleme yapılan UpdateContactOnly,
        /// sadece ChatRoom ile ilgili güncelleme yapılan UpdateChatRoomOnly metodları çağrılır.
        /// </summary>
        public static void HandleVCardReceived(string bareJid, string displayName, string avatarUrl, string lastActivityUtc, string lastAvatarSaveUtc, string bio)
        {
            try
            {
                // FirstOrDefault takes the first match by bare JID; a contact is matched on
                // BareJid and a chat room on FriendJidBare.
                ElroniaContact contactInList = FriendManager.Instance.ContactList.Where(x => x.BareJid == bareJid).FirstOrDefault();
                ChatRoom chatRoomInList = ChatManager.Instance.ChatRooms.Where(x => x.FriendJidBare == bareJid).FirstOrDefault();

                bool isInContacts = contactInList != null;
                bool isInChatRooms = chatRoomInList != null;
                if (isInContacts && isInChatRooms)
                {
                    UpdateContactAndChatRoom(contactInList, chatRoomInList, displayName, avatarUrl, lastActivityUtc, lastAvatarSaveUtc, bio);
                }
                else if (isInContacts)
                {
                    UpdateContactOnly(contactInList, displayName, avatarUrl, lastActivityUtc, lastAvatarSaveUtc, bio);
                }
                else if (isInChatRooms)
                {
                    // A chat room with no contact gets only name and avatar updates, because a
                    // room has no bio field to take one.
                    UpdateChatRoomOnly(chatRoomInList, displayName, avatarUrl, lastAvatarSaveUtc);
                }
                else
                {
                    LogManager.Instance.Log("XmppVCardHelper - HandleIqReceived WARNING: Not in contact list and no chat room... " + bareJid);
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - HandleIqReceived ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Keeps a contact and its chat room in step: a new display name also renames the room, and
        /// one downloaded file path is shared by both. Whether the avatar changed is judged against
        /// the contact's timestamp only.
        /// </summary>
        private static void UpdateContactAndChatRoom(ElroniaContact contact, ChatRoom chatRoom, string displayName, string avatarUrl, string lastActivityUtc, string lastAvatarSaveUtc, string bio)
        {
            try
            {
                bool isUpdateNeeded = false;
                bool isDisplayNameEmpty = string.IsNullOrWhiteSpace(displayName);
                bool isAvatarUrlEmpty = string.IsNullOrWhiteSpace(avatarUrl);
                bool isBioEmpty = string.IsNullOrWhiteSpace(bio);

                // Blank incoming values never overwrite stored ones, so a vCard with an empty bio
                // leaves contact.Bio as it is.
                bool isDisplayNameChanged = !isDisplayNameEmpty && (displayName != contact.DisplayName);
                // Timestamps are compared as strings, not parsed, so any difference, including one
                // side being null, counts as a change.
                bool isAvatarChanged = lastAvatarSaveUtc != contact.LastAvatarSaveTimeStampUtc;
                bool isBioChanged = !isBioEmpty && (bio != contact.Bio);

                bool isAvatarFileEmpty = string.IsNullOrWhiteSpace(contact.AvatarFilePath);
                bool isChatRoomAvatarFileEmpty = string.IsNullOrWhiteSpace(chatRoom.RoomImageFilePath);

                if (isDisplayNameChanged)
                {
                    contact.DisplayName = displayName;
                    chatRoom.RoomName = displayName;
                    isUpdateNeeded = true;
                }

                if (isBioChanged)
                {
                    contact.Bio = bio;
                    isUpdateNeeded = true;
                }

                // The avatar branches are tried in order. First, if the timestamp differs and a
                // URL exists, the newer image is downloaded. Second, if a URL exists but a local
                // file is missing on either side, the image is downloaded again to fill the gap.
                // Third, if the timestamp differs and there is no URL, everything is cleared. With
                // equal timestamps, a URL and both files present, nothing happens.
                if (isAvatarChanged && !isAvatarUrlEmpty)
                {
                    // Daha son sunucuda kayda geçirilmiş bir resim varsa al ve indir
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    // Old files are replaced only after the new download succeeds; if SaveUrlImage
                    // returns blank, the timestamp stays old so the next vCard retries.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        // Eski dosyayı telefondan siliyoruz
                        if (!isAvatarFileEmpty)
                        {
                            // Mevcut contact resmini sil
                            DependencyService.Get<IImageManager>().DeleteLocalFile(contact.AvatarFilePath);
                        }
                        else if (!isChatRoomAvatarFileEmpty)
                        {
                            // Mevcut chat room resmini sil
                            DependencyService.Get<IImageManager>().DeleteLocalFile(chatRoom.RoomImageFilePath);
                        }

                        // Only one old file is deleted, the contact's if present and otherwise the
                        // room's, and both records then point at the same new file.
                        contact.AvatarUrl = avatarUrl;
                        contact.AvatarFilePath = result;
                        contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        chatRoom.RoomImageUrl = avatarUrl;
                        chatRoom.RoomImageFilePath = result;
                        chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucuda eski kayıt kalmış
                else if (!isAvatarUrlEmpty && (isAvatarFileEmpty || isChatRoomAvatarFileEmpty))
                {
                    // Eski sunucu resmini indirip kaydediyoruz
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    // This branch is reached only when the timestamps match, so the stored
                    // timestamp is rewritten with the same value and the URL fields are left as
                    // they are.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        contact.AvatarFilePath = result;
                        contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        chatRoom.RoomImageFilePath = result;
                        chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucudaki avatar silinmiş
                else if (isAvatarChanged && isAvatarUrlEmpty)
                {
                    // For a deleted avatar, both URLs and both paths are cleared and the new
                    // timestamp is stored, so a repeat of the same vCard does not reach this
                    // branch again.
                    contact.AvatarUrl = "";
                    chatRoom.RoomImageUrl = "";
                    // Contact'a ait image file'ı sil
                    if (!isAvatarFileEmpty)
                    {
                        DependencyService.Get<IImageManager>().DeleteLocalFile(contact.AvatarFilePath);
                    }
                    // ChatRoom'a ait image file'ı sil
                    else if (!isChatRoomAvatarFileEmpty)
                    {
                        DependencyService.Get<IImageManager>().DeleteLocalFile(chatRoom.RoomImageFilePath);
                    }
                    contact.AvatarFilePath = "";
                    contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                    chatRoom.RoomImageFilePath = "";
                    chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                    isUpdateNeeded = true;
                }

                if (isUpdateNeeded)
                {
                    // Both records are written whenever any field changed, even when only the
                    // contact's bio did.
                    App.ElroniaDB.AddElroniaContact(contact, false);
                    App.ElroniaDB.AddChatRoom(chatRoom);
                }

                if (isDisplayNameChanged)
                {
                    // The shared contact list is re-sorted only after a name change; bio and
                    // avatar updates leave its order alone.
                    FriendManager.Instance.UpdateAndSortContactList(FriendManager.Instance.ContactList);
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - UpdateContactAndChatRoomFromIq ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Applies the same rules as UpdateContactAndChatRoom to the contact alone, for a JID that
        /// has no chat room.
        /// </summary>
        private static void UpdateContactOnly(ElroniaContact contact, string displayName, string avatarUrl, string lastActivityUtc, string lastAvatarSaveUtc, string bio)
        {
            try
            {
                bool isUpdateNeeded = false;
                bool isDisplayNameEmpty = string.IsNullOrWhiteSpace(displayName);
                bool isAvatarUrlEmpty = string.IsNullOrWhiteSpace(avatarUrl);
                bool isBioEmpty = string.IsNullOrWhiteSpace(bio);

                bool isDisplayNameChanged = !isDisplayNameEmpty && (displayName != contact.DisplayName);
                bool isAvatarChanged = lastAvatarSaveUtc != contact.LastAvatarSaveTimeStampUtc;
                bool isBioChanged = !isBioEmpty && (bio != contact.Bio);

                bool isAvatarFileEmpty = string.IsNullOrWhiteSpace(contact.AvatarFilePath);

                if (isDisplayNameChanged)
                {
                    contact.DisplayName = displayName;
                    isUpdateNeeded = true;
                }

                if (isBioChanged)
                {
                    contact.Bio = bio;
                    isUpdateNeeded = true;
                }

                // Biri avatar'ını değiştirmiş
                if (isAvatarChanged && !isAvatarUrlEmpty)
                {
                    // Daha son sunucuda kayda geçirilmiş bir resim varsa al ve indir
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        // Eski dosyayı telefondan siliyoruz
                        if (!isAvatarFileEmpty)
                        {
                            // Mevcut contact resmini sil
                            DependencyService.Get<IImageManager>().DeleteLocalFile(contact.AvatarFilePath);
                        }

                        contact.AvatarUrl = avatarUrl;
                        contact.AvatarFilePath = result;
                        contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucuda eski kayıt kalmış
                else if (!isAvatarUrlEmpty && isAvatarFileEmpty)
                {
                    // Eski sunucu resmini indirip kaydediyoruz
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    // This branch is reached only when the timestamps match and the local file is
                    // missing, and it re-downloads the current avatar.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        contact.AvatarFilePath = result;
                        contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucudaki avatar silinmiş
                else if (isAvatarChanged && isAvatarUrlEmpty)
                {
                    contact.AvatarUrl = "";
                    // Contact'a ait image file'ı sil
                    if (!isAvatarFileEmpty)
                    {
                        DependencyService.Get<IImageManager>().DeleteLocalFile(contact.AvatarFilePath);
                    }
                    contact.AvatarFilePath = "";
                    contact.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                    isUpdateNeeded = true;
                }

                if (isUpdateNeeded)
                {
                    App.ElroniaDB.AddElroniaContact(contact, false);
                }

                if (isDisplayNameChanged)
                {
                    FriendManager.Instance.UpdateAndSortContactList(FriendManager.Instance.ContactList);
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - UpdateContactFromIq ERROR: " + x.Message);
            }
        }

        /// <summary>
        /// Chat-room counterpart for a JID with no contact. It updates only the name and avatar,
        /// judged against the room's own RoomName and timestamp, and re-sorts no contact list.
        /// </summary>
        private static void UpdateChatRoomOnly(ChatRoom chatRoom, string displayName, string avatarUrl, string lastAvatarSaveUtc)
        {
            try
            {
                bool isUpdateNeeded = false;
                bool isDisplayNameEmpty = string.IsNullOrWhiteSpace(displayName);
                bool isAvatarUrlEmpty = string.IsNullOrWhiteSpace(avatarUrl);

                bool isDisplayNameChanged = !isDisplayNameEmpty && (displayName != chatRoom.RoomName);
                bool isAvatarChanged = lastAvatarSaveUtc != chatRoom.LastAvatarSaveTimeStampUtc;

                bool isChatRoomAvatarFileEmpty = string.IsNullOrWhiteSpace(chatRoom.RoomImageFilePath);

                if (isDisplayNameChanged)
                {
                    chatRoom.RoomName = displayName;
                    isUpdateNeeded = true;
                }

                if (isAvatarChanged && !isAvatarUrlEmpty)
                {
                    // Daha son sunucuda kayda geçirilmiş bir resim varsa al ve indir
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        // Eski dosyayı telefondan siliyoruz
                        if (!isChatRoomAvatarFileEmpty)
                        {
                            // Mevcut chat room resmini sil
                            DependencyService.Get<IImageManager>().DeleteLocalFile(chatRoom.RoomImageFilePath);
                        }

                        chatRoom.RoomImageUrl = avatarUrl;
                        chatRoom.RoomImageFilePath = result;
                        chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucuda eski kayıt kalmış
                else if (!isAvatarUrlEmpty && isChatRoomAvatarFileEmpty)
                {
                    // Eski sunucu resmini indirip kaydediyoruz
                    string result = DependencyService.Get<IImageManager>().SaveUrlImage(avatarUrl);
                    // Fills in a missing room image file when the timestamp already matches.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        chatRoom.RoomImageFilePath = result;
                        chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                        isUpdateNeeded = true;
                    }
                }
                // Sunucudaki avatar silinmiş
                else if (isAvatarChanged && isAvatarUrlEmpty)
                {
                    chatRoom.RoomImageUrl = "";
                    // ChatRoom'a ait image file'ı sil
                    if (!isChatRoomAvatarFileEmpty)
                    {
                        DependencyService.Get<IImageManager>().DeleteLocalFile(chatRoom.RoomImageFilePath);
                    }
                    chatRoom.RoomImageFilePath = "";
                    chatRoom.LastAvatarSaveTimeStampUtc = lastAvatarSaveUtc;
                    isUpdateNeeded = true;
                }

                if (isUpdateNeeded)
                {
                    App.ElroniaDB.AddChatRoom(chatRoom);
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - UpdateChatRoomFromIq ERROR: " + x.Message);
            }
        }
        #region UpdateLastLoginTime
        /// <summary>
        /// Stores whichever of lastLogin and lastLogout parses as the later time, keeping the
        /// original string, and a tie picks lastLogin. A null or unparseable input throws inside
        /// the try, is logged, and changes nothing.
        /// </summary>
        public static void UpdateLastLoginOrLogoutTime(ElroniaContact contact, string lastLogin, string lastLogout)
        {
            try
            {
                string lastSeenTimeStampUtc = "";
                // If lastLogin parses to 10:00 and lastLogout to 12:00, CompareTo is negative and
                // lastLogout is kept.
                lastSeenTimeStampUtc = DateTime.Parse(lastLogin).CompareTo(DateTime.Parse(lastLogout)) >= 0 ? lastLogin : lastLogout;
                if (contact.LastActivityUtc != lastSeenTimeStampUtc)
                {
                    contact.LastActivityUtc = lastSeenTimeStampUtc;

                    // The open chat page's subtitle shows last-seen text only when this contact's
                    // room is the current one and the contact is offline; the contact is saved
                    // either way.
                    if (ChatManager.Instance.CurrentChatRoom != null)
                    {
                        if (contact.BareJid == ChatManager.Instance.CurrentChatRoom.FriendJidBare)
                        {
                            if (!contact.IsOnline)
                            {
                                ChatManager.Instance.UpdateChatPageSubtitle(TimeStampManager.Instance.GetLastSeenTime(lastSeenTimeStampUtc));
                            }
                        }
                    }

                    App.ElroniaDB.AddElroniaContact(contact, false);
                }
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - UpdateLastActivityTime ERROR: " + x.Message);
            }
        }
        #endregion UpdateLastLoginTime
        #region VCard Avatar Cache
        /// <summary>
        /// The part before '@' is taken as the phone number, so "12345@host" gives "12345". A JID
        /// without '@' is used whole, and a null JID gives an empty string.
        /// </summary>
        public static string GetElroniaUserAvatarUrlByJid(string bareJid)
        {
            string result = "";

            try
            {
                result = GetElroniaUserAvatarUrlByPhoneNumber(bareJid.Split('@')[0]);
            }
            catch
            {

            }

            return result;
        }

        public static string GetElroniaUserAvatarUrlByPhoneNumber(string phoneNumber)
        {
            try
            {
                // For the phone "12345" this gives
                // {ElroniaApiUrl}/AllUserFile/12345/Image/12345{XmppUserAvatarFileName}.jpg.
                return $"{Strings.Instance.ElroniaApiUrl}/AllUserFile/{phoneNumber}/Image/{phoneNumber}{Strings.Instance.XmppUserAvatarFileName}.jpg";
            }
            catch
            {

            }

            return "";
        }

        /// <summary>
        /// Wraps the URL in a UriImageSource cached for seven days. A null or relative URL makes
        /// the Uri constructor throw, which is logged and yields null.
        /// </summary>
        public static UriImageSource GetCachedAvatar(string url)
        {
            try
            {
                return new UriImageSource
                {
                    Uri = new Uri(url),
                    CachingEnabled = true,
                    CacheValidity = TimeSpan.FromDays(7)
                };
            }
            catch (Exception x)
            {
                LogManager.Instance.Log("XmppVCardHelper - GetCachedAvatar ERROR: " + x.Message);
            }

            return null;
        }
        #endregion VCard Avatar Cache
    }
}
