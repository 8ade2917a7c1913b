/*
 * Persists the app's user preferences and small pieces of app state as key/value pairs in the
 * cross-platform store returned by Plugin.Settings.CrossSettings.Current. Each property pairs a
 * private key string with a default value: the getter reads the stored value or falls back to that
 * default, and the setter writes straight through to the store. Values therefore survive restarts,
 * and no copy is kept in this class. Reset writes the defaults back for every property except
 * GeneralSettings, which it does not touch.
 */
namespace Elronia.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Read from CrossSettings.Current on every access rather than cached, so each property get
        /// or set goes through whatever store the plugin currently supplies.
        /// </summary>
        static Plugin.Settings.Abstractions.ISettings AppSettings
        {
            get { return Plugin.Settings.CrossSettings.Current; }
        }


        #region Setting Constants

        /// <summary>
        /// The key strings identify entries in persisted storage, so renaming one makes its getter
        /// return the default and leaves the old value stored under the old name. Each key must
        /// also stay unique, or two properties would read and overwrite the same entry.
        /// </summary>
        const string SettingsKey = "settings_key";
        /// <summary>
        /// The default fields are static readonly rather than const and serve two uses: the getters
        /// return them when a key has never been written, and Reset writes them back explicitly.
        /// </summary>
        static readonly string SettingsDefault = string.Empty;

        const string VibrationKey = "vibration_key";
        static readonly bool VibrationDefault = true;

        const string EnableLoggingKey = "enablelogging_key";
        static readonly bool EnableLoggingDefault = false;

        const string ShowEmailChatRoomKey = "show_email_chat_room_key";
        static readonly bool ShowEmailChatRoomDefault = true;

        const string ShowElroniaInfoChatRoomKey = "show_elronia_info_chat_room_key";
        static readonly bool ShowElroniaInfoChatRoomDefault = true;

        const string ShowHuaweiProtectedAppChatRoomKey = "show_Huawei_protected_app_chat_room_key";
        static readonly bool ShowHuaweiProtectedAppChatRoomDefault = true;

        const string ShowXiaoMiStartUpAppChatRoomKey = "show_Xiaomi_startup_app_chat_room_key";
        static readonly bool ShowXiaoMiStartUpAppChatRoomDefault = true;

        const string ShowGroupChatHistoryChatRoomKey = "show_group_chat_history_chat_room_key";
        static readonly bool ShowGroupChatHistoryChatRoomDefault = true;

        const string AutoRejoinGroupChatsKey = "auto_rejoin_group_chats_key";
        static readonly bool AutoRejoinGroupChatsDefault = true;

        const string LanguageKey = "language_key";
        static readonly string LanguageDefault = string.Empty;

        const string AppLaunchCountKey = "app_launch_count_key";
        /// <summary>
        /// The launch count is stored as a string, with "0" as its default. Callers that count
        /// launches must parse it and write back the formatted number, for example reading "3" and
        /// storing "4".
        /// </summary>
        static readonly string AppLaunchCountDefault = "0";

        const string DidSyncLocationsKey = "did_sync_locations_key";
        static readonly bool DidSyncLocationsDefault = false;

        /// <summary>
        /// This key has no "_key" suffix, unlike the others, and must stay exactly as written to
        /// keep finding the stored token.
        /// </summary>
        const string FcmTokenKey = "fcm_token";
        static readonly string FcmTokenDefault = string.Empty;

        const string IsLaunchOnWindowsStartEnabledKey = "is_launch_on_windows_start_enabled_key";
        static readonly bool IsLaunchOnWindowsStartEnabledDefault = false;

        const string ShowEnableAutoLaunchButtonMainPageKey = "show_enable_auto_launch_button_main_page_key";
        static readonly bool ShowEnableAutoLaunchButtonMainPageDefault = true;

        const string ForceUseGoogleMapsAPIFor86Key = "force_use_google_maps_api_for_86_key";
        static readonly bool ForceUseGoogleMapsAPIFor86Default = false;

        #endregion


        /// <summary>
        /// This value is left out of Reset, so it keeps its stored value across a reset.
        /// </summary>
        public static string GeneralSettings
        {
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }

        /// <summary>
        /// This getter and setter show the pattern every property here follows. A get on an
        /// unwritten key returns VibrationDefault (true) without storing it, and a set replaces any
        /// earlier value for the same key.
        /// </summary>
        public static bool VibrationSetting
        {
            get => AppSettings.GetValueOrDefault(VibrationKey, VibrationDefault);
            set => AppSettings.AddOrUpdateValue(VibrationKey, value);
        }

        public static bool EnableLoggingSetting
        {
            get => AppSettings.GetValueOrDefault(EnableLoggingKey, EnableLoggingDefault);
            set => AppSettings.AddOrUpdateValue(EnableLoggingKey, value);
        }

        public static bool ShowEmailChatRoomSetting
        {
            get => AppSettings.GetValueOrDefault(ShowEmailChatRoomKey, ShowEmailChatRoomDefault);
            set => AppSettings.AddOrUpdateValue(ShowEmailChatRoomKey, value);
        }

        public static bool ShowElroniaInfoChatRoomSetting
        {
            get => AppSettings.GetValueOrDefault(ShowElroniaInfoChatRoomKey, ShowElroniaInfoChatRoomDefault);
            set => AppSettings.AddOrUpdateValue(ShowElroniaInfoChatRoomKey, value);
        }

        public static bool ShowHuaweiProtectedAppChatRoomSetting
        {
            get => AppSettings.GetValueOrDefault(ShowHuaweiProtectedAppChatRoomKey, ShowHuaweiProtectedAppChatRoomDefault);
            set => AppSettings.AddOrUpdateValue(ShowHuaweiProtectedAppChatRoomKey, value);
        }

        public static bool ShowXiaoMiStartUpAppChatRoomSetting
        {
            get => AppSettings.GetValueOrDefault(ShowXiaoMiStartUpAppChatRoomKey, ShowXiaoMiStartUpAppChatRoomDefault);
            set => AppSettings.AddOrUpdateValue(ShowXiaoMiStartUpAppChatRoomKey, value);
        }

        public static bool ShowGroupChatHistoryChatRoomSetting
        {
            get => AppSettings.GetValueOrDefault(ShowGroupChatHistoryChatRoomKey, ShowGroupChatHistoryChatRoomDefault);
            set => AppSettings.AddOrUpdateValue(ShowGroupChatHistoryChatRoomKey, value);
        }

        public static bool AutoRejoinGroupChatsSetting
        {
            get => AppSettings.GetValueOrDefault(AutoRejoinGroupChatsKey, AutoRejoinGroupChatsDefault);
            set => AppSettings.AddOrUpdateValue(AutoRejoinGroupChatsKey, value);
        }

        public static string LanguageSetting
        {
            get => AppSettings.GetValueOrDefault(LanguageKey, LanguageDefault);
            set => AppSettings.AddOrUpdateValue(LanguageKey, value);
        }

        /// <summary>
        /// The setter stores any string, so nothing here ensures the stored text is a number.
        /// </summary>
        public static string AppLaunchCount
        {
            get => AppSettings.GetValueOrDefault(AppLaunchCountKey, AppLaunchCountDefault);
            set => AppSettings.AddOrUpdateValue(AppLaunchCountKey, value);
        }

        public static bool DidSyncLocations
        {
            get => AppSettings.GetValueOrDefault(DidSyncLocationsKey, DidSyncLocationsDefault);
            set => AppSettings.AddOrUpdateValue(DidSyncLocationsKey, value);
        }

        /// <summary>
        /// An empty string means no token has been stored, whether that is the first run or after
        /// Reset.
        /// </summary>
        public static string FcmToken
        {
            get => AppSettings.GetValueOrDefault(FcmTokenKey, FcmTokenDefault);
            set => AppSettings.AddOrUpdateValue(FcmTokenKey, value);
        }

        public static bool IsLaunchOnWindowsStartEnabled
        {
            get => AppSettings.GetValueOrDefault(IsLaunchOnWindowsStartEnabledKey, IsLaunchOnWindowsStartEnabledDefault);
            set => AppSettings.AddOrUpdateValue(IsLaunchOnWindowsStartEnabledKey, value);
        }

        public static bool ShowEnableAutoLaunchButtonMainPage
        {
            get => AppSettings.GetValueOrDefault(ShowEnableAutoLaunchButtonMainPageKey, ShowEnableAutoLaunchButtonMainPageDefault);
            set => AppSettings.AddOrUpdateValue(ShowEnableAutoLaunchButtonMainPageKey, value);
        }

        public static bool ForceUseGoogleMapsApiFor86
        {
            get => AppSettings.GetValueOrDefault(ForceUseGoogleMapsAPIFor86Key, ForceUseGoogleMapsAPIFor86Default);
            set => AppSettings.AddOrUpdateValue(ForceUseGoogleMapsAPIFor86Key, value);
        }

        /// <summary>
        /// Reset writes each default into the store rather than removing the keys, so the entries
        /// exist afterwards with default values. If a default field is later changed, for example
        /// VibrationDefault from true to false, users who already ran Reset keep the old stored
        /// true until it is written again.
        /// </summary>
        public static void Reset()
        {
            // The assignments go through the public setters, so each one performs its own store
            // write. A failure part way through leaves the earlier settings reset and the later
            // ones unchanged.
            VibrationSetting = VibrationDefault;
            EnableLoggingSetting = EnableLoggingDefault;
            ShowEmailChatRoomSetting = ShowEmailChatRoomDefault;
            ShowElroniaInfoChatRoomSetting = ShowElroniaInfoChatRoomDefault;
            ShowHuaweiProtectedAppChatRoomSetting = ShowHuaweiProtectedAppChatRoomDefault;
            ShowXiaoMiStartUpAppChatRoomSetting = ShowXiaoMiStartUpAppChatRoomDefault;
            ShowGroupChatHistoryChatRoomSetting = ShowGroupChatHistoryChatRoomDefault;
            AutoRejoinGroupChatsSetting = AutoRejoinGroupChatsDefault;
            LanguageSetting = LanguageDefault;
            AppLaunchCount = AppLaunchCountDefault;
            DidSyncLocations = DidSyncLocationsDefault;
            // Clearing the token to empty here means any code that relies on FcmToken will see no
            // token until a new one is assigned.
            FcmToken = FcmTokenDefault;
            IsLaunchOnWindowsStartEnabled = IsLaunchOnWindowsStartEnabledDefault;
            ShowEnableAutoLaunchButtonMainPage = ShowEnableAutoLaunchButtonMainPageDefault;
            // This is the last of the fifteen properties Reset restores. A new setting added to
            // the class is not reset unless it also gets a line in this method.
            ForceUseGoogleMapsApiFor86 = ForceUseGoogleMapsAPIFor86Default;
        }
    }
}
