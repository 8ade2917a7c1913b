/*
 * Carries a recommended user's Jid, avatar URL, display name, email and location, plus the mutual
 * friend's Jid, all as plain strings.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class RecommendedUserEventArgs
    {
        public string MutualFriendJid { get; set; }
        public string RecommendedUserJid { get; set; }
        public string RecommendedUserAvatarUrl { get; set; }
        public string RecommendedUserDisplayName { get; set; }
        public string RecommendedUserEmail { get; set; }
        public string RecommendedUserLocation { get; set; }
    }
}
