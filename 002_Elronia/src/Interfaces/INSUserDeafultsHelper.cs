using Elronia.Models;
using Elronia.Models.ShareAPI;

namespace Elronia.Interfaces
{
    /// <summary>
    /// Shared storage used to exchange data with the iOS share API.
    /// </summary>
    public interface INSUserDeafultsHelper
    {
        // Adds user to shared storage as a serialized array of User objects.
        bool AddUser(User user);

        // Syncs chat rooms to shared storage as a serialized array of ChatRoom objects.
        bool SyncChatRooms(ChatRoom[] chatRooms);

        // Syncs contacts to shared storage as a serialized array of ElroniaContact objects.
        bool SyncContacts(ElroniaContact[] contacts);

        // Returns an array of messages from iOS share API and clears it afterwards.
        string[] GetAndClearSharedMessages();

        // Returns an array of ShareMessage objects from the iOS share API and clears it afterwards.
        ShareMessage[] GetAndClearShareMessages();
    }
}
