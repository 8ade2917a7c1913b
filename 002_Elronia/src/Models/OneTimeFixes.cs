using SQLite;

namespace Elronia.Models
{
    /// <summary>
    /// One row of flags, each set once its one-time data fix or migration has run.
    /// </summary>
    public class OneTimeFixes
    {
        /// <summary>
        /// Each flag is false on a new row, so every fix counts as not run until its flag is set
        /// and the row saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// SQLite takes column names from the property names, so renaming any of these flags
        /// changes its stored column.
        /// </summary>
        public bool newUpdateEmail { get; set; }
        public bool DidAddAliasToChatRoom { get; set; }
        public bool DidAddAliasToExistingContacts { get; set; }
        public bool DidAddContactBookEmails { get; set; }
        public bool DidConvertElroniaContactToElroniaContact2 { get; set; }
        public bool DidDeleteContactsWithBadMobileNumber { get; set; }
        public bool DidFixZeroTimestampForGroupChats { get; set; }
        public bool DidRejoinGroupsFromXmppList { get; set; }
        public bool DidResyncEmailWithSpread { get; set; }
        public bool DidSetupNSUserDefaultsForiOSAppGroup { get; set; }
        public bool IsChatMessageIdIssueFixed { get; set; }
        public bool IsChatRoomNameIssueFixed { get; set; }
        public bool IsCountryCodeProblemFixed { get; set; }
        public bool IsElroniaInfoChatRoomFeatureAdded { get; set; }
        public bool IsGroupChatHistoryChatRoomAdded { get; set; }
        public bool IsHuaweiProtectedAppInfoChatRoomAdded { get; set; }
        public bool IsOfficialAccountsFeatureImproved { get; set; }
        public bool IsXiaoMiStartUpAppInfoChatRoomAdded { get; set; }
    }
}
