/*
 * Supplies the app's fixed protocol tokens, XMPP namespaces, service addresses and a per-platform
 * color palette through one shared instance. Literal values come back unchanged on every read,
 * while JIDs, subdomains and API URLs are concatenated from ElroniaDomainName each time they are
 * read. The palette works differently: its properties are plain settable strings, filled once by
 * the private constructor. The constructor switches on the Xamarin.Forms runtime platform to
 * choose Android, iOS or default values, and any copies between colors are made at that moment
 * only. A single helper tests the first character of a string against a fixed code-unit range.
 */
using Xamarin.Essentials;

namespace Elronia
{
    public class Strings
    {
        /// <summary>
        /// Callers reach every value through this property; the constructor is private and invoked
        /// only by the initializer below, so this is the one object the class ever creates.
        /// </summary>
        public static Strings Instance { get { return _instance; } }
        /// <summary>
        /// The runtime sets this field before it is first read, so the platform switch in the
        /// constructor runs once and the palette is never rebuilt afterwards.
        /// </summary>
        private static Strings _instance = new Strings();

        /// <summary>
        /// The base host that the JID, MUC, pubsub and API URL properties concatenate onto, so
        /// editing this one literal changes all of them.
        /// </summary>
        public string ElroniaDomainName { get { return "chat-server.example"; } }
        public string ElroNiaApiKey { get { return "<API_KEY>"; } }
        public string GoogleMapApiKey { get { return "<GOOGLE_MAP_API_KEY>"; } }
        public string GoogleAndroidKey { get { return "<GOOGLE_ANDROID_KEY>"; } }
        public string BaiduMapApiKey { get { return "<BAIDU_MAP_API_KEY>"; } }
        public string BingMapApiKey { get { return "<BING_MAP_API_KEY>"; } }
        public string ElroNiaUWPSuccessLogin { get { return "UWPLogin"; } }
        public string ElroNiaPasswordDesKey { get { return "<PASSWORD_DES_KEY>"; } }

        public string XmppGroupInfoSeparator { get { return ";"; } }

        public string XmppTagSendPush { get { return "sendpush"; } }
        public string XmppTagTime { get { return "time"; } }
        public string XmppTagAvatarUrl { get { return "avatarurl"; } }
        public string XmppTagLastActivityUtc { get { return "lastactivityutc"; } }
        public string XmppTagLastAvatarSaveUtc { get { return "lastavatarsaveutc"; } }
        public string XmppTagQRHash { get { return "qrhash"; } }
        public string XmppTagBio { get { return "bio"; } }
        public string XmppUserAvatarFileName { get { return "useravatar"; } }


        public string XmppSubjectChat { get { return "chat"; } }
        public string XmppSubjectImage { get { return "img"; } }
        public string XmppSubjectPdf { get { return "pdf"; } }
        public string XmppSubjectVoice { get { return "voice"; } }
        public string XmppSubjectEmail { get { return "email"; } }
        public string XmppSubjectFile { get { return "file"; } }

        public string XmppSubjectVideo { get { return "video"; } }
        public string XmppSubjectLocation { get { return "location"; } }

        public string XmppSubjectDelete { get { return "delete"; } }
        /// <summary>
        /// Unlike the lowercase subject tokens, these two are capitalized; string equality with ==
        /// in C# is ordinal and case-sensitive, so they must be matched exactly.
        /// </summary>
        public string XmppTypeGroupChat { get { return "GroupChat"; } }
        public string XmppMucRemoved { get { return "Removed"; } }
        public string XmppMucPeopleNearby { get { return "peoplenearby"; } }

        /// <summary>
        /// The extension namespace URIs are fixed literals that spell out the host themselves, so
        /// unlike the JIDs beside them they do not follow ElroniaDomainName.
        /// </summary>
        public string XmppElroNiaIqMessagePeopleNearbyXMLNS { get { return "http://chat-server.example/extensions/messagepeoplenearby"; } }
        /// <summary>
        /// JIDs are built from ElroniaDomainName on each read, so changing the domain moves every
        /// service address with it, e.g. "messagepeoplenearby@chat-server.example".
        /// </summary>
        public string XmppElroNiaIqMessagePeopleNearbyJid { get { return "messagepeoplenearby@" + ElroniaDomainName; } }


        public string XmppElroNiaIqGroupChatProfilesXMLNS { get { return "http://chat-server.example/extensions/groupchatprofiles"; } }
        public string XmppElroNiaIqGroupChatProfilesJid { get { return "groupchatprofiles@" + ElroniaDomainName; } }
        public string XmppElroNiaIqGroupChatProfilesElement { get { return "groupchat"; } }

        public string XmppElroNiaIqRecommendedFriendsXMLNS { get { return "http://chat-server.example/extensions/recommendedfriends"; } }
        public string XmppElroNiaIqRecommendedFriendsJid { get { return "recommendedfriends@" + ElroniaDomainName; } }

        public string XmppElroNiaIqVerifyEmailXMLNS { get { return "http://chat-server.example/extensions/verifyemail"; } }
        public string XmppElroNiaIqVerifyEmailJid { get { return "verifyemail@" + ElroniaDomainName; } }
        public string XmppElroNiaIqVerifyEmailElement { get { return "emailverification"; } }

        public string XmppElroNiaIqSpreadSyncXMLNS { get { return "http://chat-server.example/extensions/syncwithspread"; } }
        public string XmppElroNiaIqSpreadSyncJid { get { return "syncwithspread@" + ElroniaDomainName; } }
        public string XmppElroNiaIqSpreadSyncElement { get { return "spreadsync"; } }

        public string XmppElroNiaIqRoomsId { get { return "ALLROOMS"; } }
        /// <summary>
        /// This group of namespaces uses a colon-separated form instead of an http URI, and the
        /// mixed-case "elroNia" prefix is part of each literal.
        /// </summary>
        public string XmppElroNiaIqRoomsXMLNS { get { return "elroNia:iq:rooms"; } }

        public string XmppElroNiaIqGetUsernamesXMLNS { get { return "elroNia:iq:username"; } }

        public string XmppElroNiaIqCheckElroNiaUsersId { get { return "ISUSER"; } }
        public string XmppElroNiaIqCheckElroNiaUsersXMLNS { get { return "elroNia:roster"; } }

        public string XmppElroNiaIqRegisterPushXMLNS { get { return "http://chat-server.example/extensions/push"; } }
        public string XmppElroNiaIqRegisterPushElement { get { return "register"; } }

        public string XmppElroNiaIqSetPushNameXMLNS { get { return "elroNia:pushName"; } }
        public string XmppElroNiaIqSetPushNameElement { get { return "pushName"; } }

        public string XmppElroNiaIqLoginLogoutTimeXMLNS { get { return "elroNia:iq:loginlogouttime"; } }

        /// <summary>
        /// Built from three concatenated parts but with the same shape as the other JIDs, e.g.
        /// "qrlogin@chat-server.example" and "addresses@chat-server.example".
        /// </summary>
        public string XmppElroNiaIqQRLoginJid { get { return "qrlogin" + "@" + ElroniaDomainName; } }
        public string XmppElroNiaIqAddressesJid { get { return "addresses" + "@" + ElroniaDomainName; } }


        /// <summary>
        /// The retrieve element and the rsm set element use standard XMPP namespaces for message
        /// archiving and result set management, rather than the app's own extension URIs.
        /// </summary>
        public string XmppElroNiaIqRetrieveXMLNS { get { return "urn:xmpp:archive"; } }
        public string XmppElroniaIqRetrieveElement { get { return "retrieve"; } }

        public string XmppElroniaRetrieveSetMaxXMLNS { get { return "http://jabber.org/protocol/rsm"; } }
        public string XmppElroniaRetrieveSetMaxElement { get { return "set"; } }

        /// <summary>
        /// Each read prefixes the base domain, giving "muc.chat-server.example" and
        /// "pubsub.chat-server.example".
        /// </summary>
        public string ElroniaMucDomainName { get { return "muc." + ElroniaDomainName; } }
        public string ElroniaPubSubDomainName { get { return "pubsub." + ElroniaDomainName; } }
        public string ElroNiaQRLoginHash { get { return "QR_LOGIN_HASH"; } }
        public string ElroNiaSubscriptionNode { get { return "-subscription-node"; } }


        public string ElroniaApiUrl { get { return "http://servicetig." + ElroniaDomainName; } }
        public string ElroniaApiUrl2 { get { return "http://servicetig." + ElroniaDomainName + "/"; } }
        public string EmailJidUser { get { return "email_chat"; } }

        public string WebViewJsHideBars { get { return "WEB_VIEW_JS_HIDE_BARS"; } }

        public string MatrixLicenseKey
        {
            get
            {
                return "<MATRIX_LICENSE_KEY>";
            }
        }
        public string TestAccPhone { get { return "85200004321"; } }
        public string TestAccPword { get { return "<TEST_ACCOUNT_PASSWORD>"; } }
        public string TempPastedImgFileName { get { return "pastedimg.jpg"; } }
        public string VerifyEmailParameter { get { return "verifyemail"; } }
        public string SetEmailParameter { get { return "setemail"; } }
        public string AdminNumber { get { return "85200000000"; } }

        /// <summary>
        /// Standard culture tags; the three Chinese variants differ only in their region subtag.
        /// </summary>
        public string SimplifiedChineseLangCode { get { return "zh-CN"; } }
        public string TraditionalChineseLangCode { get { return "zh-TW"; } }
        public string CantoneseLangCode { get { return "zh-HK"; } }
        public string EnglishLangCode { get { return "en-US"; } }

        public string SelectedImages { get { return "SELECTED_IMAGES"; } }


        /// <summary>
        /// Every color from here down is a public auto-property holding a hex string. The
        /// constructor assigns each one once, but any code can overwrite it afterwards.
        /// </summary>
        public string AccentColor { get; set; }

        public string BrandColor { get; set; }
        public string BrandColorDark { get; set; }
        public string BrandColorMediumLight { get; set; }
        public string BrandColorLight { get; set; }
        public string BrandColorExtraLight { get; set; }

        public string NavBarColor { get; set; }
        public string NavBarTextColor { get; set; }
        public string NavBarUnselectedTextColor { get; set; }

        public string TabBackgroundColor { get; set; }
        public string TabTextColor { get; set; }
        public string LightTextColor { get; set; }
        public string EntryPlaceholderColor { get; set; }
        public string MouseOverTabHighlight { get; set; }


        public string MyMessageBackgroundColor { get; set; }
        public string FriendMessageBackgroundColor { get; set; }
        public string MyMessageTextColor { get; set; }
        public string FriendMessageTextColor { get; set; }
        public string MyMessageTimeColor { get; set; }
        public string FriendMessageTimeColor { get; set; }
        public string GroupChatNameColor { get; set; }
        public string LatestMessageTextColor { get; set; }
        public string LatestMessageTimeColor { get; set; }
        public string SeparatorColor { get; set; }

        public string AlertBackgroundColor { get; set; }
        public string AlertIconColor { get; set; }
        public string AlertTextColor { get; set; }
        public string TableSeparatorColor { get; set; }

        public string SendMessageButtonBackgroundColor { get; set; }
        public string SendMessageButtonImageColor { get; set; }
        public string ChatActionButtonBackgroundColor { get; set; }
        public string ChatActionButtonImageColor { get; set; }

        public string LatestMessageDraftTextColor { get; set; }
        public string UrlLinkColor { get; set; }
        public string UrlLinkBackgroundColorIncoming { get; set; }
        public string UrlLinkBackgroundColorOutgoing { get; set; }
        public string AddRoundButtonBackgroundColor { get; set; }
        public string ChatPageBackgroundColor { get; set; }
        public string SmallDetailTextColor { get; set; }
        public string ConfirmationColor { get; set; }
        public string CancelColor { get; set; }
        public string ChatBarBackgroundColor { get; set; }
        public string ChatAreaDividerColor { get; set; }
        public string PeopleNearbyCellActiveColor { get; set; }

        /// <summary>
        /// Private, so the static initializer is the only place a palette is built.
        /// </summary>
        private Strings()
        {
            // RuntimePlatform is a string matched against the Device platform name constants. Any
            // value other than Android or iOS falls through to the default palette.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.Android:
                    {
                        // Each of the three branches assigns every color property, so none is left
                        // null after construction on any platform.
                        AccentColor = "#FF00C952";

                        BrandColor = "#FF4CAF50";
                        BrandColorDark = "#FF1B5E20";
                        BrandColorMediumLight = "#FF81C784";
                        BrandColorLight = "#FFA5D6A7";
                        BrandColorExtraLight = "#FFC8E6C9";

                        NavBarColor = "#EDEDF0";
                        NavBarTextColor = "#181820";
                        NavBarUnselectedTextColor = "#FFAAAAAA";

                        // Copies the value NavBarColor already holds, "#EDEDF0". This is a
                        // one-time copy, so setting NavBarColor later leaves TabBackgroundColor
                        // unchanged, and moving this line above the NavBarColor assignment would
                        // copy null instead.
                        TabBackgroundColor = NavBarColor;
                        TabTextColor = NavBarTextColor;
                        LightTextColor = "#999999";
                        EntryPlaceholderColor = "#BABABA";
                        MouseOverTabHighlight = "#10FFFFFF";
                        MyMessageBackgroundColor = "#FFB5F48D";
                        FriendMessageBackgroundColor = "#FFFFFFFF";
                        MyMessageTextColor = "#FF333333";
                        FriendMessageTextColor = "#FF333333";
                        MyMessageTimeColor = "#FF666666";
                        FriendMessageTimeColor = "#FF999999";
                        GroupChatNameColor = "#FFAAAAAA";
                        // Both latest-message colors copy LightTextColor, so it must be assigned
                        // first; here both become "#999999".
                        LatestMessageTextColor = LightTextColor;
                        LatestMessageTimeColor = LightTextColor;
                        SeparatorColor = "#FFDDDDDD";
                        AlertBackgroundColor = "#FFFFEDED";
                        AlertIconColor = "#FFF85656";
                        AlertTextColor = "#FF993D3D";
                        TableSeparatorColor = NavBarColor;
                        SendMessageButtonBackgroundColor = "#FF00C952";
                        SendMessageButtonImageColor = "#FFFFFFFF";
                        ChatActionButtonBackgroundColor = "#00FFFFFF";
                        ChatActionButtonImageColor = NavBarTextColor;

                        LatestMessageDraftTextColor = "#FFF44336";
                        UrlLinkColor = "#FF6495ED";
                        UrlLinkBackgroundColorIncoming = "#1A000000";
                        UrlLinkBackgroundColorOutgoing = "#1A000000";
                        // Reuses the send button color assigned above, "#FF00C952". That equals
                        // AccentColor's literal but is not read from AccentColor.
                        AddRoundButtonBackgroundColor = SendMessageButtonBackgroundColor;
                        ChatPageBackgroundColor = NavBarColor;
                        SmallDetailTextColor = "#FF888888";
                        // Android derives confirmation from the brand color, so it becomes
                        // "#FF4CAF50".
                        ConfirmationColor = BrandColor;
                        CancelColor = "#FFFF5252";
                        ChatBarBackgroundColor = "#F5F5F8";
                        ChatAreaDividerColor = "#28000000";

                        PeopleNearbyCellActiveColor = "#FFEAFFE5";
                    }
                    break;
                case Xamarin.Forms.Device.iOS:
                    {
                        AccentColor = "#FF007AFF";

                        BrandColor = "#FF007AFF";
                        BrandColorDark = "#FF005CBF";
                        BrandColorMediumLight = "#FF00AAFF";
                        BrandColorLight = "#FF5AC8FA";
                        BrandColorExtraLight = "#FFA8E4FF";

                        NavBarColor = "#FFF7F7F7";
                        // NavBarTextColor copies BrandColor, and TabTextColor then copies
                        // NavBarTextColor, so all three read "#FF007AFF"; AccentColor holds the
                        // same literal independently.
                        NavBarTextColor = BrandColor;
                        NavBarUnselectedTextColor = "#FFAAAAAA";

                        TabBackgroundColor = NavBarColor;
                        TabTextColor = NavBarTextColor;
                        LightTextColor = "#FFAAAAAA";
                        EntryPlaceholderColor = "#FFCCCCCC";
                        MouseOverTabHighlight = "#10FFFFFF";
                        // Outgoing bubbles, the send button and the chat action button all take
                        // AccentColor at this point. A later change through AccentColor's setter
                        // would not reach them.
                        MyMessageBackgroundColor = AccentColor;
                        FriendMessageBackgroundColor = "#FFDEDEDE";
                        MyMessageTextColor = "#FFFFFFFF";
                        FriendMessageTextColor = "#FF333333";
                        MyMessageTimeColor = "#FFEAEAEA";
                        FriendMessageTimeColor = "#FF999999";
                        GroupChatNameColor = "#FFAAAAAA";
                        LatestMessageTextColor = "#FFA0A0A0";
                        LatestMessageTimeColor = "#FFA0A0A0";
                        SeparatorColor = "#FFCECED2";
                        AlertBackgroundColor = "#FFFFEDED";
                        AlertIconColor = "#FFF85656";
                        AlertTextColor = "#FF993D3D";
                        TableSeparatorColor = "#FFEFEFF4";
                        SendMessageButtonBackgroundColor = AccentColor;
                        SendMessageButtonImageColor = "#FFFFFFFF";
                        ChatActionButtonBackgroundColor = AccentColor;
                        ChatActionButtonImageColor = "#FFFFFFFF";

                        LatestMessageDraftTextColor = "#FFFF3B30";
                        UrlLinkColor = BrandColor;
                        UrlLinkBackgroundColorIncoming = "#FFC7C7C7";
                        UrlLinkBackgroundColorOutgoing = "#FF006DE5";
                        AddRoundButtonBackgroundColor = SendMessageButtonBackgroundColor;
                        ChatPageBackgroundColor = "#FFFFFFFF";
                        SmallDetailTextColor = "#FF888888";
                        ConfirmationColor = BrandColor;
                        CancelColor = "#FFFF3B30";
                        ChatBarBackgroundColor = "#FFFFFFFF";
                        // Depends on SeparatorColor having been assigned earlier in this branch,
                        // giving "#FFCECED2".
                        ChatAreaDividerColor = SeparatorColor;

                        PeopleNearbyCellActiveColor = "#FFEAFFE5";
                    }
                    break;
                // This branch assigns the gray and text colors first because several later lines,
                // such as TableSeparatorColor and GroupChatNameColor, copy them.
                default:
                    {
                        NavBarColor = "#38C4C4C4";
                        NavBarTextColor = "#FF000000";
                        TableSeparatorColor = NavBarColor;
                        SeparatorColor = NavBarColor;
                        LightTextColor = "#FF727272";
                        LatestMessageTextColor = LightTextColor;
                        LatestMessageTimeColor = LightTextColor;
                        // LightTextColor fans out to four properties in this branch, so each of
                        // them becomes "#FF727272".
                        GroupChatNameColor = LightTextColor;
                        SmallDetailTextColor = LightTextColor;
                        ChatPageBackgroundColor = "#FFF2F2F2";

                        AccentColor = "#FF0078D7";

                        // AccentColor is set just above, so BrandColor copies "#FF0078D7"; the
                        // other brand shades are independent literals.
                        BrandColor = AccentColor;
                        BrandColorDark = "#FF005A9E";
                        BrandColorMediumLight = "#FF429CE3";
                        BrandColorLight = "#FF76B9ED";
                        BrandColorExtraLight = "#FFA6D8FF";

                        NavBarUnselectedTextColor = "#FFAAAAAA";

                        // TabBackgroundColor copies NavBarColor ("#38C4C4C4"), but unlike the
                        // other branches TabTextColor is its own literal rather than a copy of
                        // NavBarTextColor.
                        TabBackgroundColor = NavBarColor;
                        TabTextColor = "#FFFFFFFF";
                        EntryPlaceholderColor = "#FFCCCCCC";
                        MouseOverTabHighlight = "#10FFFFFF";
                        MyMessageBackgroundColor = AccentColor;
                        FriendMessageBackgroundColor = "#FFFFFFFF";
                        MyMessageTextColor = "#FFFFFFFF";
                        FriendMessageTextColor = "#FF333333";
                        MyMessageTimeColor = "#FFFFFFFF";
                        FriendMessageTimeColor = "#FF333333";
                        AlertBackgroundColor = "#FFFFEDED";
                        AlertIconColor = "#FFF85656";
                        AlertTextColor = "#FF993D3D";
                        SendMessageButtonBackgroundColor = AccentColor;
                        SendMessageButtonImageColor = "#FFFFFFFF";
                        ChatActionButtonBackgroundColor = "#FFD8D8D8";
                        ChatActionButtonImageColor = "#FF666666";

                        LatestMessageDraftTextColor = "#FFD81515";
                        UrlLinkColor = AccentColor;
                        UrlLinkBackgroundColorIncoming = "#1A000000";
                        UrlLinkBackgroundColorOutgoing = "#1A000000";
                        AddRoundButtonBackgroundColor = SendMessageButtonBackgroundColor;

                        // Confirmation and cancel are literals here, whereas the Android and iOS
                        // branches derive ConfirmationColor from BrandColor.
                        ConfirmationColor = "#FF22AC38";
                        CancelColor = "#FFE81123";
                        ChatBarBackgroundColor = "#FFE5E5E5";
                        ChatAreaDividerColor = "#00FFFFFF";

                        // PeopleNearbyCellActiveColor, the three alert colors and
                        // MouseOverTabHighlight carry identical literals in all three branches.
                        PeopleNearbyCellActiveColor = "#FFEAFFE5";
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when the first character falls in a fixed numeric range and false for empty
        /// input. Characters after the first are never examined.
        /// </summary>
        public bool StartsWithChineseCharacter(string str)
        {
            // Empty input returns false before str[0] is read, which would otherwise throw
            // IndexOutOfRangeException; a null argument still throws NullReferenceException at
            // str.Length.
            if (str.Length <= 0)
                return false;
            // Compares the first UTF-16 code unit as a number, accepting 19968 through 40958. For
            // "中" (U+4E2D, 20013) the result is true, and for "A" (65) it is false. Characters
            // outside the Basic Multilingual Plane begin with a surrogate code unit of at least
            // 0xD800, so they return false.
            return str[0] >= 19968 && str[0] < 40959;
        }
    }
}
