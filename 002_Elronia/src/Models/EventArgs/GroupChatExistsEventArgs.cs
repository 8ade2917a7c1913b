/*
 * Reports whether a group chat exists, with its RoomJid and RoomName strings.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class GroupChatExistsEventArgs
    {
        public bool GroupExists { get; set; }
        public string RoomJid { get; set; }
        public string RoomName { get; set; }
    }
}
