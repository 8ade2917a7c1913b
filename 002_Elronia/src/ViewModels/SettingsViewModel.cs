/*
 * Exposes app settings as bindable booleans whose setters raise a change notification only when
 * the value differs. VibrationSetting, EnableLoggingSetting and UseGoogleMapsAPISetting read and
 * write the Settings store on every access. The other setting properties keep a private copy that
 * the constructor loads from Settings; their setters change only that copy and write nothing back
 * to Settings. AreButtonControlsEnabled has no stored counterpart.
 */
using Elronia.Helpers;
using Elronia.Resx;

namespace Elronia.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Copies loaded once in the constructor; the matching property setters change only these
        /// fields.
        /// </summary>
        bool _areButtonControlsEnabled;
        bool _showElroniaInfoChatRoomSetting;
        bool _showEmailChatRoomSetting;
        bool _showHuaweiProtectedAppChatRoomSetting;
        bool _showXiaoMiStartUpAppChatRoomSetting;
        bool _showGroupChatHistoryChatRoomSetting;
        bool _launchOnStartupSetting;

        /// <summary>
        /// Starts true from the constructor and exists only on this instance; nothing here reads or
        /// stores it elsewhere.
        /// </summary>
        public bool AreButtonControlsEnabled
        {
            get => _areButtonControlsEnabled;
            set
            {
                if (_areButtonControlsEnabled != value)
                {
                    _areButtonControlsEnabled = value;
                    OnPropertyChanged(nameof(AreButtonControlsEnabled));
                }

            }
        }

        /// <summary>
        /// Reads and writes Settings.VibrationSetting directly, so a new value is stored
        /// immediately and no field is kept. EnableLoggingSetting follows the same pattern.
        /// </summary>
        public bool VibrationSetting
        {
            set
            {
                if (Settings.VibrationSetting != value)
                {
                    Settings.VibrationSetting = value;
                    OnPropertyChanged(nameof(VibrationSetting));
                }
            }
            get
            {
                return Settings.VibrationSetting;
            }
        }

        /// <summary>
        /// A new value goes only to _showElroniaInfoChatRoomSetting.
        /// Settings.ShowElroniaInfoChatRoomSetting keeps its old value, and the field is never
        /// reloaded after construction.
        /// </summary>
        public bool ShowElroniaInfoChatRoomSetting
        {
            set
            {
                if (_showElroniaInfoChatRoomSetting != value)
                {
                    _showElroniaInfoChatRoomSetting = value;
                    OnPropertyChanged(nameof(ShowElroniaInfoChatRoomSetting));
                }

            }
            get
            {
                return _showElroniaInfoChatRoomSetting;
            }
        }

        public bool ShowEmailChatRoomSetting
        {
            set
            {
                if (_showEmailChatRoomSetting != value)
                {
                    _showEmailChatRoomSetting = value;
                    OnPropertyChanged(nameof(ShowEmailChatRoomSetting));
                }

            }
            get
            {
                return _showEmailChatRoomSetting;
            }
        }

        public bool ShowHuaweiProtectedAppChatRoomSetting
        {
            set
            {
                if (_showHuaweiProtectedAppChatRoomSetting != value)
                {
                    _showHuaweiProtectedAppChatRoomSetting = value;
                    OnPropertyChanged(nameof(ShowHuaweiProtectedAppChatRoomSetting));
                }

            }
            get
            {
                return _showHuaweiProtectedAppChatRoomSetting;
            }
        }

        public bool ShowXiaoMiStartUpAppChatRoomSetting
        {
            set
            {
                if (_showXiaoMiStartUpAppChatRoomSetting != value)
                {
                    _showXiaoMiStartUpAppChatRoomSetting = value;
                    OnPropertyChanged(nameof(ShowXiaoMiStartUpAppChatRoomSetting));
                }

            }
            get
            {
                return _showXiaoMiStartUpAppChatRoomSetting;
            }
        }

        public bool ShowGroupChatHistoryChatRoomSetting
        {
            set
            {
                if (_showGroupChatHistoryChatRoomSetting != value)
                {
                    _showGroupChatHistoryChatRoomSetting = value;
                    OnPropertyChanged(nameof(ShowGroupChatHistoryChatRoomSetting));
                }

            }
            get
            {
                return _showGroupChatHistoryChatRoomSetting;
            }
        }

        public bool EnableLoggingSetting
        {
            set
            {
                if (Settings.EnableLoggingSetting != value)
                {
                    Settings.EnableLoggingSetting = value;
                    OnPropertyChanged(nameof(EnableLoggingSetting));
                }
            }
            get
            {
                return Settings.EnableLoggingSetting;
            }
        }

        /// <summary>
        /// Binds under a different name from the stored Settings.ForceUseGoogleMapsApiFor86, which
        /// it reads and writes directly.
        /// </summary>
        public bool UseGoogleMapsAPISetting
        {
            set
            {
                if (Settings.ForceUseGoogleMapsApiFor86 != value)
                {
                    Settings.ForceUseGoogleMapsApiFor86 = value;
                    OnPropertyChanged(nameof(UseGoogleMapsAPISetting));
                }
            }
            get
            {
                return Settings.ForceUseGoogleMapsApiFor86;
            }
        }

        /// <summary>
        /// Loaded from the differently named Settings.IsLaunchOnWindowsStartEnabled; a change here
        /// alters only _launchOnStartupSetting.
        /// </summary>
        public bool LaunchOnStartupSetting
        {
            set
            {
                if (_launchOnStartupSetting != value)
                {
                    _launchOnStartupSetting = value;
                    OnPropertyChanged(nameof(LaunchOnStartupSetting));
                }
            }
            get
            {
                return _launchOnStartupSetting;
            }
        }


        /// <summary>
        /// The field-backed properties copy Settings only here, so changes made to Settings later
        /// do not show in them until a new instance is created.
        /// </summary>
        public SettingsViewModel()
        {
            _areButtonControlsEnabled = true;
            _showElroniaInfoChatRoomSetting = Settings.ShowElroniaInfoChatRoomSetting;
            _showEmailChatRoomSetting = Settings.ShowEmailChatRoomSetting;
            _showHuaweiProtectedAppChatRoomSetting = Settings.ShowHuaweiProtectedAppChatRoomSetting;
            _showXiaoMiStartUpAppChatRoomSetting = Settings.ShowXiaoMiStartUpAppChatRoomSetting;
            _showGroupChatHistoryChatRoomSetting = Settings.ShowGroupChatHistoryChatRoomSetting;
            _launchOnStartupSetting = Settings.IsLaunchOnWindowsStartEnabled;
        }
    }
}
