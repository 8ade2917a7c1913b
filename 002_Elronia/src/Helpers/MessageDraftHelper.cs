/*
 * Holds the text being typed for a chat, then writes it to or clears it from a ChatRoom and passes
 * that room to App.ElroniaDB.AddChatRoom. DraftText never holds null, and both methods skip the
 * database call when nothing would change.
 */
using System;
using Elronia.Managers;
using Elronia.Models;

namespace Elronia.Helpers
{
    public class MessageDraftHelper
    {
        string _draftText;
        public string DraftText
        {
            get
            {
                return _draftText;
            }
            set
            {
                _draftText = value == null ? string.Empty : value;
            }
        }

        public MessageDraftHelper()
        {
            _draftText = string.Empty;
        }

        public void ClearChatRoomDraftText(ChatRoom chatRoom)
        {
            try
            {
                if (chatRoom == null || string.IsNullOrEmpty(chatRoom.DraftText))
                {
                    return;
                }

                chatRoom.DraftText = string.Empty;
                App.ElroniaDB.AddChatRoom(chatRoom);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MessageDraftHelper - ClearChatRoomDraftText ERROR: " + ex.ToString());
            }
        }

        public void SetChatRoomDraftText(ChatRoom chatRoom)
        {
            try
            {
                // The equality check avoids a database write when the room already holds this
                // draft. An empty draft still overwrites a room whose DraftText is null, because
                // null and empty compare unequal here.
                if (chatRoom == null || chatRoom.DraftText == _draftText)
                {
                    return;
                }

                chatRoom.DraftText = _draftText;
                App.ElroniaDB.AddChatRoom(chatRoom);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MessageDraftHelper - SetChatRoomDraftText ERROR: " + ex.ToString());
            }
        }
    }
}
