/*
 * Builds the settings screen as a TableView and handles what each of its cells and buttons does.
 * The sections, cells and their order differ for Android, iOS and UWP. Switch cells either write
 * an app setting or show and hide one official chat room through ChatManager. Tap cells open help,
 * feedback, the log file or a language picker, and two buttons clear chat data or log out. A
 * SettingsViewModel is the binding context, and its AreButtonControlsEnabled flag both greys out
 * the bound cells and buttons and stops a second action from starting while one runs. Clearing
 * data and logging out both delete media files, found through records read from App.ElroniaDB,
 * before that database is emptied.
 */
using System;

using Xamarin.Forms;
using Elronia.Managers;
using Elronia.Helpers;
using System.IO;
using System.Linq;
using Elronia.ViewModels;
using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Models;
using Elronia.Resx;
using Elronia.Data;
using Elronia.Templates;
using Elronia.Views.EmailViews;
using Plugin.Settings;
using Acr.UserDialogs;

namespace Elronia.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Binding context for the page. Every tap and button handler reads and writes its
        /// AreButtonControlsEnabled as a busy flag, and the cells and buttons bind their IsEnabled
        /// to that same property.
        /// </summary>
        SettingsViewModel _settingsViewModel;
        /// <summary>
        /// Set to true in OnAppearing and never set back to false. Every switch handler checks it,
        /// so Toggled events raised during construction, before the page first appears, change no
        /// setting and no chat room.
        /// </summary>
        bool _isPageLoaded;
        /// <summary>
        /// Language picker built once in the constructor and reused on every tap. It is never
        /// rebuilt, so the languages it hides depend on the culture that was current when this page
        /// was created.
        /// </summary>
        ActionSheetConfig newLanguageConfig;

        /// <summary>
        /// Everything the page shows is built here in one pass, with nothing rebuilt when the page
        /// appears again. Which cells exist therefore reflects the device, the user and the culture
        /// at the moment of construction.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            _settingsViewModel = new SettingsViewModel();
            // The cells and buttons built in CreateLayout bind IsEnabled to
            // "AreButtonControlsEnabled" by name and take this object as their source through the
            // page.
            BindingContext = _settingsViewModel;

            Title = AppResources.Settings;

            InitializeNewLanguageConfig();
            CreateLayout();
        }

        protected override void OnAppearing()
        {
            // From here on the switch handlers write their values. The flag is set before
            // base.OnAppearing, so it is already true for anything that runs during the base call.
            _isPageLoaded = true;

            base.OnAppearing();
        }

        /// <summary>
        /// Fills newLanguageConfig with one option for each language the app is not already using.
        /// It also adds a system-language option and a Cancel button.
        /// </summary>
        void InitializeNewLanguageConfig()
        {
            try
            {
                // Each language resource is split on ';'. Parts [0] and [1] form the option label
                // "part0 (part1)", and part [1] is also the name shown in the confirmation alert.
                // If a resource has no ';', the indexing below throws, the catch logs it, and the
                // sheet keeps only the options added before that point.
                string[] simplifiedChinese = AppResources.SimplifiedChinese.Split(';');
                string[] traditionalChinese = AppResources.TraditionalChinese.Split(';');
                string[] cantonese = AppResources.Cantonese.Split(';');
                string[] english = AppResources.English.Split(';');

                // UseBottomSheet selects the Acr.UserDialogs bottom-sheet style. The Cancel option
                // carries no action, so it closes the sheet without choosing a language.
                newLanguageConfig = new ActionSheetConfig()
                {
                    UseBottomSheet = true,
                    Cancel = new ActionSheetOption(AppResources.Cancel)
                };

                // Name of the culture in use, for example "zh-HK" or "en-US". Each check below
                // hides the option that matches it.
                string currentCultureInfo = App.CultureInformation.Name;

                // Each Chinese option is hidden when the culture equals either its code from
                // Strings or a second literal name. This matches the same language whichever form
                // the culture name takes.
                if (currentCultureInfo != Strings.Instance.SimplifiedChineseLangCode && currentCultureInfo != "zh-Hans")
                {
                    // The lambda captures the split array, so part [1] is read again when the user
                    // picks this option.
                    newLanguageConfig.Add($"{simplifiedChinese[0]} ({simplifiedChinese[1]})", () => ConfirmNewLanguage(Strings.Instance.SimplifiedChineseLangCode, simplifiedChinese[1]));
                }

                if (currentCultureInfo != Strings.Instance.TraditionalChineseLangCode && currentCultureInfo != "zh-Hant")
                {
                    newLanguageConfig.Add($"{traditionalChinese[0]} ({traditionalChinese[1]})", () => ConfirmNewLanguage(Strings.Instance.TraditionalChineseLangCode, traditionalChinese[1]));
                }

                if (currentCultureInfo != Strings.Instance.CantoneseLangCode && currentCultureInfo != "zh-HK")
                {
                    newLanguageConfig.Add($"{cantonese[0]} ({cantonese[1]})", () => ConfirmNewLanguage(Strings.Instance.CantoneseLangCode, cantonese[1]));
                }

                // English is matched by prefix instead: any culture starting with "en" after
                // ToLower, such as "en-GB" or "EN-us", hides the English option.
                if (currentCultureInfo != Strings.Instance.EnglishLangCode && !currentCultureInfo.ToLower().StartsWith("en"))
                {
                    newLanguageConfig.Add($"{english[0]} ({english[1]})", () => ConfirmNewLanguage(Strings.Instance.EnglishLangCode, english[1]));
                }

                // Added whatever the culture is. It passes string.Empty as the language, and
                // ConfirmNewLanguage stores that value in Settings.LanguageSetting unchanged.
                newLanguageConfig.Add(AppResources.SystemLanguage, () => ConfirmNewLanguage(string.Empty, AppResources.SystemLanguage));
            }
            catch (Exception ex)
            {
                // If a resource read or a Split call throws before the config is created,
                // newLanguageConfig stays null. Otherwise it keeps whatever options were added
                // before the failure.
                LogManager.Instance.Log("SettingsPage - InitializeNewLanguageConfig ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds every cell once, then the switch on Device.RuntimePlatform decides which cells go
        /// into which sections and what becomes Content. On a platform that matches no case,
        /// Content is left as it was.
        /// </summary>
        void CreateLayout()
        {
            #region TableView

            // HasUnevenRows lets each row keep its own height, so the button rows and the label
            // rows can differ in size.
            var tableView = new CustomTableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var tableRoot = new TableRoot();

            // Untitled section used only on Android, where every cell goes into this single
            // section.
            var generalSection = new TableSection();

            // Added to the table only on UWP desktop devices, where it holds the launch-on-startup
            // switch.
            var systemSettingsSection = new TableSection
            {
                Title = AppResources.App
            };

            // The titled sections are filled only in the iOS and UWP cases.
            var helpSection = new TableSection
            {
                Title = AppResources.Help
            };

            var chatSection = new TableSection
            {
                Title = AppResources.Chat
            };

            var otherSettingsSection = new TableSection
            {
                Title = AppResources.General
            };

            var miscellaneousSection = new TableSection
            {
                Title = AppResources.Miscellaneous
            };

            var languageSection = new TableSection
            {
                Title = AppResources.Language
            };

            var loggingSection = new TableSection
            {
                Title = AppResources.Logging
            };

            var dataSection = new TableSection
            {
                Title = AppResources.Data
            };

            #endregion

            #region Help View Cell

            var helpLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Help);

            var helpStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            ViewCell helpViewCell = new ViewCell();

            // On Android the cell gets an icon before its label and is wrapped by
            // GetAndroidTableCellFrame, which takes a handler with the (object, Point) signature.
            // Other platforms use the plain stack layout with ViewCell.Tapped. Both routes end in
            // HandleHelpSettingTapped.
            if (Device.RuntimePlatform == "Android")
            {
                var helpImage = CommonTemplates.GetTableCellImageIcon();
                helpImage.Source = ImageSource.FromFile("help.png");

                helpStackLayout.Children.Add(helpImage);
                helpStackLayout.Children.Add(helpLabel);

                helpViewCell.View = CommonTemplates.GetAndroidTableCellFrame(helpStackLayout, OnHelpSettingTapped_Android);
            }
            else
            {
                helpStackLayout.Children.Add(helpLabel);
                helpViewCell.View = helpStackLayout;

                helpViewCell.Tapped += OnHelpSettingTapped;
            }

            // Greys out the cell while another action holds AreButtonControlsEnabled at false.
            helpViewCell.SetBinding(ViewCell.IsEnabledProperty, "AreButtonControlsEnabled");

            #endregion

            // Each switch cell gets its label text, a binding path string and its Toggled handler.
            // Those handlers ignore toggles until _isPageLoaded is true.
            var vibrationViewCell = CommonTemplates.GetTableSwitchCell(AppResources.Vibration, "VibrationSetting", VibrationSetting_OnChanged);

            var showElroniaInfoChatRoomViewCell = CommonTemplates.GetTableSwitchCell(AppResources.ShowElroniaInfoChatRoom, "ShowElroniaInfoChatRoomSetting", ShowElroniaInfoChatRoomSetting_OnChanged);

            var showEmailChatRoomViewCell = CommonTemplates.GetTableSwitchCell(AppResources.ShowEmailChatRoom, "ShowEmailChatRoomSetting", ShowEmailChatRoomSetting_OnChanged);

            // The Huawei and Xiaomi cells are built on every platform but added only on Android,
            // and only when the device name matches.
            var showHuaweiProtectedAppChatRoomViewCell = CommonTemplates.GetTableSwitchCell(AppResources.ShowHuaweiProtectedAppChatRoom, "ShowHuaweiProtectedAppChatRoomSetting", ShowHuaweiProtectedAppChatRoomSetting_OnChanged);

            var showXiaoMiStartUpAppChatRoomViewCell = CommonTemplates.GetTableSwitchCell(AppResources.ShowXiaoMiStartUpAppChatRoom, "ShowXiaoMiStartUpAppChatRoomSetting", ShowXiaoMiStartUpAppChatRoomSetting_OnChanged);

            var showGroupChatHistoryChatRoomViewCell = CommonTemplates.GetTableSwitchCell(AppResources.ShowGroupChatHistoryChatRoom, "ShowGroupChatHistoryChatRoomSetting", ShowGroupChatHistoryChatRoomSetting_OnChanged);

            var enableLoggingViewCell = CommonTemplates.GetTableSwitchCell(AppResources.EnableLogging, "EnableLoggingSetting", EnableLoggingSetting_OnChanged);

            // Added on Android, iOS and UWP only when is86UserNumber is true.
            var useGoogleMapsAPIViewCell = CommonTemplates.GetTableSwitchCell(AppResources.UseGoogleMapsAPISetting, "UseGoogleMapsAPISetting", ForceUseGoogleMapsSetting_OnChanged);

            #region Language View Cell

            // The language and feedback cells are created here and filled in by the shared
            // platform check below. It mirrors the help cell: icon plus frame on Android, label
            // plus Tapped elsewhere.
            var languageLabel = CommonTemplates.GetTableCellTextLabel(AppResources.SetLanguage);

            var languageStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            ViewCell languageViewCell = new ViewCell();

            #endregion

            #region Feedback View Cell

            var feedbackLabel = CommonTemplates.GetTableCellTextLabel(AppResources.Feedback);

            var feedbackStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            ViewCell feedbackViewCell = new ViewCell();

            #endregion

            if (Device.RuntimePlatform == "Android")
            {
                var languageImage = CommonTemplates.GetTableCellImageIcon();
                languageImage.Source = ImageSource.FromFile("language.png");

                languageStackLayout.Children.Add(languageImage);
                languageStackLayout.Children.Add(languageLabel);

                languageViewCell.View = CommonTemplates.GetAndroidTableCellFrame(languageStackLayout, OnSetLanguageViewCellTapped_Android);

                var feedbackImage = CommonTemplates.GetTableCellImageIcon();
                feedbackImage.Source = ImageSource.FromFile("feedback.png");

                feedbackStackLayout.Children.Add(feedbackImage);
                feedbackStackLayout.Children.Add(feedbackLabel);

                feedbackViewCell.View = CommonTemplates.GetAndroidTableCellFrame(feedbackStackLayout, OnFeedbackViewCellTapped_Android);
            }
            else
            {
                languageStackLayout.Children.Add(languageLabel);
                languageViewCell.View = languageStackLayout;

                languageViewCell.Tapped += OnSetLanguageViewCellTapped;

                feedbackStackLayout.Children.Add(feedbackLabel);
                feedbackViewCell.View = feedbackStackLayout;

                feedbackViewCell.Tapped += OnFeedbackViewCellTapped;
            }

            languageViewCell.SetBinding(ViewCell.IsEnabledProperty, "AreButtonControlsEnabled");

            feedbackViewCell.SetBinding(ViewCell.IsEnabledProperty, "AreButtonControlsEnabled");

            #region Clear Data View Cell

            // The Clear Data and Logout buttons share ButtonStyle and CancelColor. Both bind
            // IsEnabled to AreButtonControlsEnabled, so they are disabled while any action runs.
            var clearDataButton = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["CancelColor"],
                Text = AppResources.ClearData,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            clearDataButton.SetBinding(VisualElement.IsEnabledProperty, "AreButtonControlsEnabled");

            clearDataButton.Clicked += OnClearDataButtonClicked;

            var clearDataStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            // On Android the stack behind the button takes TableSeparatorColor.
            if (Device.RuntimePlatform == "Android")
            {
                clearDataStackLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
            }

            clearDataStackLayout.Children.Add(clearDataButton);

            var clearDataViewCell = new ViewCell
            {
                View = clearDataStackLayout
            };

            #endregion

            #region Logout View Cell

            // Built on every platform, but the switch below adds it only on Android devices whose
            // name contains "XIAOMI".
            var logoutButton = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["CancelColor"],
                Text = AppResources.Logout,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            logoutButton.SetBinding(VisualElement.IsEnabledProperty, "AreButtonControlsEnabled");

            logoutButton.Clicked += OnLogoutButtonClicked;

            var logoutStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            if (Device.RuntimePlatform == "Android")
            {
                logoutStackLayout.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];
            }
            
            logoutStackLayout.Children.Add(logoutButton);

            var logoutViewCell = new ViewCell()
            {
                View = logoutStackLayout
            };

            #endregion

            #region LogFile View Cell

            var logFileLabel = CommonTemplates.GetTableCellTextLabel(AppResources.LogFile);

            var logFileStackLayout = CommonTemplates.GetTableCellStackLayout(true);

            ViewCell logFileViewCell = new ViewCell();

            // Same pattern as the help cell, with bug.png as the Android icon and the log file
            // handlers.
            if (Device.RuntimePlatform == "Android")
            {
                var logFileImage = CommonTemplates.GetTableCellImageIcon();
                logFileImage.Source = ImageSource.FromFile("bug.png");

                logFileStackLayout.Children.Add(logFileImage);
                logFileStackLayout.Children.Add(logFileLabel);

                logFileViewCell.View = CommonTemplates.GetAndroidTableCellFrame(logFileStackLayout, OnLogFileViewCellTapped_Android);
            }
            else
            {
                logFileStackLayout.Children.Add(logFileLabel);
                logFileViewCell.View = logFileStackLayout;

                logFileViewCell.Tapped += OnLogFileViewCellTapped;
            }

            logFileViewCell.SetBinding(ViewCell.IsEnabledProperty, "AreButtonControlsEnabled");

            #endregion

            // True when the user's Jid begins with "86"; it decides whether the Google Maps switch
            // is added. App.User and its JidUser must be non-null when the page is built, because
            // this line reads both.
            bool is86UserNumber = App.User.JidUser.StartsWith("86");

            // The platforms arrange the same cells differently. Android uses one untitled section,
            // while iOS and UWP use titled sections. The language cell is added only on Android
            // and iOS, the Huawei, Xiaomi and logout cells only on Android, and the
            // launch-on-startup cell only on UWP.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    // The device name is compared upper-cased below, so a name containing "huawei"
                    // in any casing matches.
                    var deviceName = DeviceControlManager.Instance.DeviceName;

                    generalSection.Add(helpViewCell);
                    generalSection.Add(feedbackViewCell);

                    generalSection.Add(vibrationViewCell);

                    generalSection.Add(showGroupChatHistoryChatRoomViewCell);
                    generalSection.Add(showElroniaInfoChatRoomViewCell);
                    generalSection.Add(showEmailChatRoomViewCell);

                    // Huawei is checked first, so a name containing both words gets only the
                    // Huawei cell here. The Xiaomi test at the logout step is separate.
                    if (deviceName.ToUpper().Contains("HUAWEI"))
                    {
                        generalSection.Add(showHuaweiProtectedAppChatRoomViewCell);
                    }
                    else if (deviceName.ToUpper().Contains("XIAOMI"))
                    {
                        generalSection.Add(showXiaoMiStartUpAppChatRoomViewCell);
                    }

                    if (is86UserNumber)
                    {
                        generalSection.Add(useGoogleMapsAPIViewCell);
                    }

                    generalSection.Add(languageViewCell);

                    generalSection.Add(enableLoggingViewCell);
                    generalSection.Add(logFileViewCell);
                    generalSection.Add(clearDataViewCell);

                    // Logout is offered only on Xiaomi devices, as the last row of the section.
                    if (deviceName.ToUpper().Contains("XIAOMI"))
                    {
                        generalSection.Add(logoutViewCell);
                    }

                    // The whole Android table is this single section, set directly as the page
                    // Content.
                    tableRoot.Add(generalSection);

                    tableView.Root = tableRoot;

                    Content = tableView;

                    break;

                // iOS spreads the cells over six titled sections and wraps the table in a
                // StackLayout so the page can take App.iOSNavPagePadding. This case adds no
                // Huawei, Xiaomi or logout cell.
                case Device.iOS:

                    helpSection.Add(helpViewCell);
                    helpSection.Add(feedbackViewCell);

                    chatSection.Add(vibrationViewCell);

                    miscellaneousSection.Add(showGroupChatHistoryChatRoomViewCell);
                    miscellaneousSection.Add(showElroniaInfoChatRoomViewCell);
                    miscellaneousSection.Add(showEmailChatRoomViewCell);
                    if (is86UserNumber)
                    {
                        miscellaneousSection.Add(useGoogleMapsAPIViewCell);
                    }

                    languageSection.Add(languageViewCell);

                    loggingSection.Add(enableLoggingViewCell);
                    loggingSection.Add(logFileViewCell);

                    dataSection.Add(clearDataViewCell);

                    tableRoot.Add(helpSection);
                    tableRoot.Add(chatSection);
                    tableRoot.Add(miscellaneousSection);
                    tableRoot.Add(languageSection);
                    tableRoot.Add(loggingSection);
                    tableRoot.Add(dataSection);

                    tableView.Root = tableRoot;

                    // The table background uses TableSeparatorColor, the same resource the Android
                    // button rows use.
                    tableView.BackgroundColor = (Color)Application.Current.Resources["TableSeparatorColor"];

                    var stackLayout = new StackLayout();
                    stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                    stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;

                    stackLayout.Margin = 0;
                    // The padding becomes App.iOSNavPagePadding, since the platform in this case
                    // is iOS.
                    stackLayout.Padding = Device.RuntimePlatform == Device.iOS ? App.iOSNavPagePadding : 0;
                    stackLayout.Spacing = 0;

                    stackLayout.Children.Add(tableView);

                    Content = stackLayout;

                    break;

                // UWP shows the launch-on-startup switch only on desktop devices where HasApi_UWP
                // reports the Windows.ApplicationModel.StartupTask API. The section holding it is
                // added to the table only in that case.
                case Device.UWP:
                    bool isShowLaunchOnStartupSetting = false;
                    if (Device.Idiom == TargetIdiom.Desktop && DependencyService.Get<ISpecificPlatformFunctions>().HasApi_UWP("Windows.ApplicationModel.StartupTask"))
                    {
                        isShowLaunchOnStartupSetting = true;
                        var showLaunchOnStartupViewCell = CommonTemplates.GetTableSwitchCell(AppResources.LaunchOnWindowsLogin, "LaunchOnStartupSetting", ShowLaunchOnStartupSetting_OnChanged);
                        systemSettingsSection.Add(showLaunchOnStartupViewCell);
                    }

                    // On UWP the Clear Data button gets a CancelColor border and aligns to the
                    // start instead of filling the row.
                    clearDataButton.BorderColor = (Color)Application.Current.Resources["CancelColor"];
                    clearDataButton.HorizontalOptions = LayoutOptions.Start;

                    helpSection.Add(helpViewCell);
                    helpSection.Add(feedbackViewCell);

                    chatSection.Add(vibrationViewCell);

                    miscellaneousSection.Add(showGroupChatHistoryChatRoomViewCell);
                    miscellaneousSection.Add(showElroniaInfoChatRoomViewCell);
                    miscellaneousSection.Add(showEmailChatRoomViewCell);
                    if (is86UserNumber)
                    {
                        miscellaneousSection.Add(useGoogleMapsAPIViewCell);
                    }

                    dataSection.Add(clearDataViewCell);

                    tableRoot.Add(helpSection);
                    tableRoot.Add(chatSection);
                    tableRoot.Add(miscellaneousSection);
                    // Section order on UWP is help, chat, miscellaneous, logging, then the
                    // optional app section, then data.
                    loggingSection.Add(enableLoggingViewCell);
                    loggingSection.Add(logFileViewCell);
                    tableRoot.Add(loggingSection);
                    if (isShowLaunchOnStartupSetting)
                    {
                        tableRoot.Add(systemSettingsSection);
                    }
                    tableRoot.Add(dataSection);

                    tableView.Root = tableRoot;

                    Content = tableView;

                    break;
            }
        }

        void OnHelpSettingTapped(object sender, EventArgs e)
        {
            HandleHelpSettingTapped();
        }

        /// <summary>
        /// Android frame callback. The Point is not used, and both entry points run the same
        /// handler.
        /// </summary>
        void OnHelpSettingTapped_Android(object sender, Point e)
        {
            HandleHelpSettingTapped();
        }

        /// <summary>
        /// Skips the tap while another action runs, then pushes the help page on this page's own
        /// navigation stack. The flag is restored only after PushAsync completes, so repeated taps
        /// during the push do nothing.
        /// </summary>
        async void HandleHelpSettingTapped()
        {
            if (_settingsViewModel.AreButtonControlsEnabled)
            {
                _settingsViewModel.AreButtonControlsEnabled = false;

                await Navigation.PushAsync(new EmailUserGuiderPage
                {
                    Title = AppResources.Help
                });

                _settingsViewModel.AreButtonControlsEnabled = true;
            }
        }

        /// <summary>
        /// Writes the switch value straight to Settings.VibrationSetting once the page has
        /// appeared; earlier toggles are dropped.
        /// </summary>
        void VibrationSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    Settings.VibrationSetting = e.Value;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - VibrationSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows or hides the info chat room to match the switch. If OfficialAccountsManager
        /// returns no room, the handler returns without touching ChatManager, and the switch keeps
        /// its new position.
        /// </summary>
        void ShowElroniaInfoChatRoomSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    ChatRoom chatRoom = OfficialAccountsManager.Instance.GetElroniaInfoChatRoom();

                    if (chatRoom == null)
                    {
                        return;
                    }

                    if (e.Value)
                    {
                        ChatManager.Instance.ShowChatRoom(chatRoom);
                    }
                    else
                    {
                        ChatManager.Instance.HideChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowElroniaInfoChatRoomSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the info room switch, for the room from GetEmailChatRoom.
        /// </summary>
        void ShowEmailChatRoomSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    ChatRoom chatRoom = OfficialAccountsManager.Instance.GetEmailChatRoom();

                    if (chatRoom == null)
                    {
                        return;
                    }

                    if (e.Value)
                    {
                        ChatManager.Instance.ShowChatRoom(chatRoom);
                    }
                    else
                    {
                        ChatManager.Instance.HideChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowEmailChatRoomSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow, for the room from GetHuaweiProtectedAppInfoChatRoom. This cell is on screen
        /// only on Android devices whose name contains "HUAWEI".
        /// </summary>
        void ShowHuaweiProtectedAppChatRoomSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    ChatRoom chatRoom = OfficialAccountsManager.Instance.GetHuaweiProtectedAppInfoChatRoom();

                    if (chatRoom == null)
                    {
                        return;
                    }

                    if (e.Value)
                    {
                        ChatManager.Instance.ShowChatRoom(chatRoom);
                    }
                    else
                    {
                        ChatManager.Instance.HideChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowHuaweiProtectedAppChatRoomSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow, for the room from GetXiaoMiStartUpAppInfoChatRoom. This cell is on screen
        /// only on Android devices whose name contains "XIAOMI".
        /// </summary>
        void ShowXiaoMiStartUpAppChatRoomSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    ChatRoom chatRoom = OfficialAccountsManager.Instance.GetXiaoMiStartUpAppInfoChatRoom();

                    if (chatRoom == null)
                    {
                        return;
                    }

                    if (e.Value)
                    {
                        ChatManager.Instance.ShowChatRoom(chatRoom);
                    }
                    else
                    {
                        ChatManager.Instance.HideChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowXiaoMiStartUpAppChatRoomSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow, for the room from GetGroupChatHistoryChatRoom.
        /// </summary>
        void ShowGroupChatHistoryChatRoomSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    ChatRoom chatRoom = OfficialAccountsManager.Instance.GetGroupChatHistoryChatRoom();

                    if (chatRoom == null)
                    {
                        return;
                    }

                    if (e.Value)
                    {
                        ChatManager.Instance.ShowChatRoom(chatRoom);
                    }
                    else
                    {
                        ChatManager.Instance.HideChatRoom(chatRoom);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowGroupChatHistoryChatRoomSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the switch value in Settings.EnableLoggingSetting after the page has appeared.
        /// </summary>
        void EnableLoggingSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    Settings.EnableLoggingSetting = e.Value;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - EnableLoggingSetting_OnChanged ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the switch value in Settings.ForceUseGoogleMapsApiFor86. The switch itself exists
        /// only when is86UserNumber was true, and this handler logs the full exception text rather
        /// than only the message.
        /// </summary>
        void ForceUseGoogleMapsSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    Settings.ForceUseGoogleMapsApiFor86 = e.Value;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ForceUseGoogleMapsSetting_OnChanged ERROR: " + ex.ToString());
            }
        }

        void OnSetLanguageViewCellTapped(object sender, EventArgs e)
        {
            HandleSetLanguageViewCellTapped();
        }

        void OnSetLanguageViewCellTapped_Android(object sender, Point e)
        {
            HandleSetLanguageViewCellTapped();
        }

        /// <summary>
        /// Shows the language sheet built in the constructor. UserDialogs.ActionSheet returns
        /// without waiting for a choice, so AreButtonControlsEnabled is restored right away. The
        /// option the user picks later runs ConfirmNewLanguage.
        /// </summary>
        void HandleSetLanguageViewCellTapped()
        {
            if (_settingsViewModel.AreButtonControlsEnabled)
            {
                _settingsViewModel.AreButtonControlsEnabled = false;

                try
                {
                    UserDialogs.Instance.ActionSheet(newLanguageConfig);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("SettingsPage - OnChangeLanguageButtonClicked ERROR: " + ex.Message);
                }

                _settingsViewModel.AreButtonControlsEnabled = true;
            }
        }

        void OnFeedbackViewCellTapped(object sender, EventArgs e)
        {
            HandleFeedbackViewCellTapped();
        }

        void OnFeedbackViewCellTapped_Android(object sender, Point e)
        {
            HandleFeedbackViewCellTapped();
        }

        /// <summary>
        /// Pushes a new FeedbackPage on the main page's navigation stack, not on this page's own
        /// Navigation as the help handler does. Errors are logged, and the flag is restored either
        /// way.
        /// </summary>
        async void HandleFeedbackViewCellTapped()
        {
            if (_settingsViewModel.AreButtonControlsEnabled)
            {
                _settingsViewModel.AreButtonControlsEnabled = false;

                try
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new FeedbackPage { });
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("SettingsPage - HandleFeedbackViewCellTapped ERROR: " + ex.ToString());
                }

                _settingsViewModel.AreButtonControlsEnabled = true;
            }
        }

        /// <summary>
        /// Called from a language option with the code to store and the name shown in the alert.
        /// The work is posted to the main thread, so DisplayAlert runs on the UI thread whatever
        /// thread the sheet's callback arrives on.
        /// </summary>
        void ConfirmNewLanguage(string language, string localLanguageName)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // With localLanguageName "X", the title is SetLanguage, the message is
                    // ChangeLanguageTo formatted with "X", and the confirm button is
                    // ChangeLanguageConfirm formatted with "X".
                    bool isConfirmed = await Application.Current.MainPage.DisplayAlert(AppResources.SetLanguage,
                        string.Format(AppResources.ChangeLanguageTo, localLanguageName),
                        string.Format(AppResources.ChangeLanguageConfirm, localLanguageName),
                        AppResources.Cancel);

                    if (isConfirmed)
                    {
                        // The setting is written first, and SetCurrentLanguage then receives it
                        // read back from Settings.LanguageSetting, so the two always agree. The
                        // system option stores string.Empty here.
                        Settings.LanguageSetting = language;
                        Utils.SetCurrentLanguage(Settings.LanguageSetting, true);
                        
                        // Outside Android, ContactCount is assigned to itself, which runs its
                        // setter again with the same value, and the tabbed page helper is reset.
                        // Android skips both steps.
                        if (Device.RuntimePlatform != Device.Android)
                        {
                            FriendManager.Instance.ContactCount = FriendManager.Instance.ContactCount;

                            App.TabbedPageHelper.Reset();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("SettingsPage - ConfirmNewLanguage ERROR: " + ex.Message);
                }
            });
        }

        void OnLogFileViewCellTapped(object sender, EventArgs e)
        {
            HandleLogFileViewCellTapped();
        }

        void OnLogFileViewCellTapped_Android(object sender, Point e)
        {
            HandleLogFileViewCellTapped();
        }

        /// <summary>
        /// Opens the log file: UWP hands the path to IFileIO.OpenFile, while other platforms read
        /// it into an HTML page shown in a WebViewPage. An empty LogFilePath shows nothing.
        /// Failures in the inner try are ignored so the flag is still restored; the outer catch
        /// logs anything else.
        /// </summary>
        async void HandleLogFileViewCellTapped()
        {
            try
            {
                if (_settingsViewModel.AreButtonControlsEnabled)
                {
                    _settingsViewModel.AreButtonControlsEnabled = false;

                    try
                    {
                        string filePath = LogManager.Instance.LogFilePath;
                        if (filePath != string.Empty)
                        {
                            if (Device.RuntimePlatform == Device.UWP)
                            {
                                DependencyService.Get<IFileIO>().OpenFile(filePath);
                            }
                            else
                            {
                                // Each "\n" in the log becomes two <br /> tags, so "a\nb" renders
                                // as a, then a blank line, then b. The text sits in a monospace
                                // div whose background colour is also passed to WebViewPage below.
                                var htmlWebViewSource = new HtmlWebViewSource
                                {
                                    Html = "<!doctype html><html><head></head><body style=\"margin:0;padding:0;\">"
                                        + "<div style=\"width:100%;font-family:'Courier New', Courier, monospace;font-size:1rem;background-color:#252526;color:white;\">"
                                        + DependencyService.Get<IFileIO>().Read(filePath).Replace("\n", "<br /><br />")
                                        + "</div></body></html>"
                                };

                                // Pushed on the main page's navigation stack with the title
                                // "Application Log" and the same background colour as the div.
                                await Application.Current.MainPage.Navigation.PushAsync(new WebViewPage(htmlWebViewSource, true, "Application Log"
                                    , "#252526"));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    _settingsViewModel.AreButtonControlsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - HandleLogFileViewCellTapped ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks for confirmation, then leaves a running people-nearby chat and deletes the media
        /// files. It then empties chat data, zeroes the tab badges and reloads the official
        /// accounts and chat rooms.
        /// </summary>
        async void OnClearDataButtonClicked(object sender, EventArgs e)
        {
            if (_settingsViewModel.AreButtonControlsEnabled)
            {
                _settingsViewModel.AreButtonControlsEnabled = false;

                try
                {
                    bool isConfirmed = await Application.Current.MainPage.DisplayAlert(AppResources.ClearData, AppResources.ClearDataConfirmation, AppResources.Yes, AppResources.No);

                    if (isConfirmed)
                    {
                        // FirstOrDefault gives null when no chat room is a people-nearby group.
                        // The chat is stopped only when such a room exists and GroupChatManager
                        // reports it is active.
                        var peoplenearbyChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault();
                        if (peoplenearbyChatRoom != null)
                        {
                            if (GroupChatManager.Instance.IsChattingWithPeopleNearby)
                            {
                                await GroupChatManager.Instance.StopChattingWithPeopleNearby();
                            }
                        }

                        // DeleteAllFiles finds paths by reading the image and file records from
                        // App.ElroniaDB, so it must run before ClearAllChatData. Once the records
                        // are cleared, the files would stay on disk with nothing pointing to them.
                        DeleteAllFiles();

                        // This handler does not reset Settings, clear the contact list or drop the
                        // connection, unlike logout.
                        App.ElroniaDB.ClearAllChatData();

                        DeviceControlManager.Instance.ShowToast(AppResources.ClearDataSuccess, 2);
                        // Both badge counts are set to 0 through a (0, 0) tuple.
                        App.TabbedPageHelper.SetBadgeCount(new Tuple<int, int>(0, 0));

                        // Official accounts are added back before LoadChatRooms(true) rebuilds the
                        // room list.
                        OfficialAccountsManager.Instance.AddAllOfficialAccounts();
                        ChatManager.Instance.LoadChatRooms(true);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MePage - OnClearDataButtonClicked ERROR: " + ex.Message);
                }

                _settingsViewModel.AreButtonControlsEnabled = true;
            }
        }

        /// <summary>
        /// Logout, reachable only on Android devices named Xiaomi. After confirmation it deletes
        /// the log, contacts, settings, media files and database contents, drops the XMPP
        /// connection and the user, starts the app state afresh and closes the app.
        /// </summary>
        async void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            if (_settingsViewModel.AreButtonControlsEnabled)
            {
                _settingsViewModel.AreButtonControlsEnabled = false;

                try
                {
                    bool isConfirmed = await Application.Current.MainPage.DisplayAlert(AppResources.Logout, AppResources.LogoutConfirm, AppResources.Confirm, AppResources.Cancel);

                    if (isConfirmed)
                    {
                        LogManager.Instance.DeleteLogFile();

                        FriendManager.Instance.ClearContactList();

                        var peoplenearbyChatRoom = ChatManager.Instance.ChatRooms.Where(x => x.IsPeopleNearbyGroupChatRoom).FirstOrDefault();
                        if (peoplenearbyChatRoom != null)
                        {
                            if (GroupChatManager.Instance.IsChattingWithPeopleNearby)
                            {
                                await GroupChatManager.Instance.StopChattingWithPeopleNearby();
                            }
                        }

                        Settings.Reset();

                        // As in clear data, files are deleted while App.ElroniaDB still holds
                        // their records, and DeleteAllData comes only after.
                        DeleteAllFiles();

                        App.ElroniaDB.DeleteAllData();

                        App.XmppHelper.Disconnect();
                        App.User = null;
                        // A fresh ElroniaDatabase replaces the emptied one before
                        // App.Instance.Initialize runs.
                        App.ElroniaDB = new ElroniaDatabase();

                        // The connection state is cleared before Initialize runs.
                        App.XmppHasBeenConnected = false;

                        App.Instance.Initialize();

                        // The app is closed once its state has been rebuilt.
                        DependencyService.Get<ISpecificPlatformFunctions>().CloseApp();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("MePage - OnLogoutButtonClicked ERROR: " + ex.Message);
                }

                _settingsViewModel.AreButtonControlsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes every image, thumbnail and file on disk that a chat record in App.ElroniaDB
        /// points to. Records with null or blank paths, and paths with no file behind them, are
        /// skipped. One try wraps both loops, so the first exception stops all remaining deletions
        /// and is logged.
        /// </summary>
        void DeleteAllFiles()
        {
            try
            {
                //delete all images from directory
                var chatImages = App.ElroniaDB.GetAllChatImages();
                var chatFiles = App.ElroniaDB.GetAllChatFiles();

                foreach (ChatImage chatImage in chatImages)
                {
                    if (!string.IsNullOrWhiteSpace(chatImage.SmallImageFilePath))
                    {
                        // On iOS the stored value is turned into a full path by
                        // IImageManager.GetFullImagePath for both the check and the delete. Other
                        // platforms use the stored path as it is.
                        if (File.Exists(Device.RuntimePlatform == Device.iOS ? DependencyService.Get<IImageManager>().GetFullImagePath(chatImage.SmallImageFilePath) : chatImage.SmallImageFilePath))
                        {
                            //iOS has an issue with directly accessing an image file
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                File.Delete(DependencyService.Get<IImageManager>().GetFullImagePath(chatImage.SmallImageFilePath));
                            }
                            else
                            {
                                File.Delete(chatImage.SmallImageFilePath);
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                    {
                        if (File.Exists(Device.RuntimePlatform == Device.iOS ? DependencyService.Get<IImageManager>().GetFullImagePath(chatImage.ImageFilePath) : chatImage.ImageFilePath))
                        {
                            //iOS has an issue with directly accessing an image file
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                File.Delete(DependencyService.Get<IImageManager>().GetFullImagePath(chatImage.ImageFilePath));
                            }
                            else
                            {
                                File.Delete(chatImage.ImageFilePath);
                            }
                        }
                    }
                }

                // Thumbnails are resolved through GetFullImagePath on every platform, while the
                // file itself is deleted by its stored FilePath.
                foreach (ChatFile chatFile in chatFiles)
                {
                    //ios saves file names differently as DependencyService only yields guids as partial path
                    if (!string.IsNullOrWhiteSpace(chatFile.ThumbnailFilePath))
                    {
                        var chatFileThumbnailPath = DependencyService.Get<IImageManager>().GetFullImagePath(chatFile.ThumbnailFilePath);

                        if (File.Exists(chatFileThumbnailPath))
                        {
                            File.Delete(chatFileThumbnailPath);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(chatFile.FilePath))
                    {
                        if (File.Exists(chatFile.FilePath))
                        {
                            File.Delete(chatFile.FilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - DeleteAllFiles ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs only on UWP, where this switch exists. It calls SetLaunch_UWP with no arguments, so
        /// the toggled value is not passed on.
        /// </summary>
        void ShowLaunchOnStartupSetting_OnChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                if (_isPageLoaded)
                {
                    DependencyService.Get<ISpecificPlatformFunctions>().SetLaunch_UWP();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("SettingsPage - ShowLaunchOnStartupSetting_OnChanged ERROR: " + ex.Message);
            }
        }
    }
}
