/*
 * Carries a recommended friend's Jid, avatar URL, display name and location, plus the mutual
 * friend's Jid, all as plain strings.
 */
using System;
namespace Elronia.Models.EventArgs
{
    public class RecommendedFriendEventArgs
    {
        public string MutualFriendJid { get; set; }
        public string RecommendedFriendJid { get; set; }
        public string RecommendedFriendAvatarUrl { get; set; }
        public string RecommendedFriendDisplayName { get; set; }
        public string RecommendedFriendLocation { get; set; }
    }
}
