/*
 * Starts the app and keeps its process-wide state in static fields: the database, the current
 * user, the XMPP helper, screen metrics and session flags that other code reads through App. The
 * constructor names the XMPP resource and sets platform defaults. Initialize then loads stored
 * data, runs PerformOneTimeFixes, sets the language and builds the resource dictionary, and
 * LoadInitialPage chooses between registration and the main tabs. OnSleep and OnResume save or
 * clear chat drafts and arm or cancel a delayed XMPP disconnect through a shared timer ID. Static
 * navigation helpers pop and then push pages on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
// ReSharper disable InconsistentNaming
using System.Resources;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Transformations;
using Interfaces.PushNotification;
using Elronia.Data;
using Elronia.Helpers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Elronia.ViewModels;
using Elronia.ViewModels.EmailViewModels;
using Elronia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Rectangle = Xamarin.Forms.Rectangle;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;
using VisualElement = Xamarin.Forms.VisualElement;

namespace Elronia
{
    /// <summary>
    /// Almost every member is static, so startup code and the handlers below share one copy of each
    /// value. Instance points at the single object and is set in the constructor before Initialize
    /// runs.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Created in Initialize after the fixes, localization and resources. LoadInitialPage uses
        /// it when a stored user exists. It stays null if Initialize throws before reaching that
        /// point.
        /// </summary>
        public static MainTabbedPageHelper TabbedPageHelper;
        /// <summary>
        /// Opened first in Initialize. The user and rating lookups, PerformOneTimeFixes and
        /// FixImagesAndFilesInUploadingState all go through it, so it must exist before any of them
        /// runs.
        /// </summary>
        public static ElroniaDatabase ElroniaDB;
        /// <summary>
        /// Loaded from the database in Initialize. Null means no stored account: LoadInitialPage
        /// then shows registration, and OnSleep, OnResume and several one-time fixes skip their
        /// user work. A non-null user can still be unregistered, which StartXMPPDisconnectTimer and
        /// HandleAppResume check separately.
        /// </summary>
        public static User User;
        /// <summary>
        /// Read in Initialize. When the database has no rating, a new one is created and stored at
        /// once, so after Initialize it is non-null unless an exception stopped the method earlier.
        /// </summary>
        public static AppRating AppRating;
        /// <summary>
        /// Resolved from DependencyService in Initialize. IsXmppDisconnected, the disconnect timer
        /// callback and HandleAppResume all treat null as no helper and skip their calls.
        /// </summary>
        public static IXMPPHelper XmppHelper;
        public static App Instance;
        /// <summary>
        /// The screen values from here through Density are filled only by SetScreenDimensions, and
        /// they stay 0 until it runs. The iOS branch of InitializeResourceDictionary reads
        /// ScreenHeight to choose sizes, and the iOS and UWP branches read both dimensions to build
        /// screen resources.
        /// </summary>
        public static double ScreenWidth;
        public static double ScreenHeight;
        public static double ScreenHeightPx;
        public static double ScreenWidthPx;
        public static double StatusBarHeight;
        public static double StatusBarHeightPx;
        public static double NavBarHeight;
        public static double NavBarHeightPx;
        public static double Density;
        public static CultureInfo CultureInformation;

        /// <summary>
        /// Set in the constructor: 56 on Android and 64 on UWP. iOS and any other platform keep 0.
        /// </summary>
        public static double TabBarHeight = 0;
        public static readonly int MAX_USERNAME_LENGTH = 25;
        public static readonly int MAX_EMAIL_LENGTH = 40;
        public static readonly int AVATAR_SIZE = 200;
        /// <summary>
        /// Unlike the limits above, this one is not readonly, so code elsewhere can change it while
        /// the app runs.
        /// </summary>
        public static int MAX_SEND_IMAGE_SIZE = 2000;

        // SESSION variables.
        public static bool XmppHasBeenConnected = false;
        /// <summary>
        /// True while the app runs a long task; the shared templates bind this name on their pages' view models.
        /// </summary>
        public static bool IsBusy { get; set; }
        /// <summary>
        /// True while there is no XMPP connection.
        /// </summary>
        public static bool IsXmppDisconnected { get { return XmppHelper == null || XmppHelper.GetXMPPState() != XMPPState.Connected; } }
        /// <summary>
        /// Set to true by the DidRejoinGroupsFromXmppList fix when a stored user exists. Nothing in
        /// this class sets it back.
        /// </summary>
        public static bool ShouldRejoinPreviousGroupChats = false;
        public static bool IsInAnotherActivity = false; // Needed to prevent timer code that can disconnect XMPP when leaving for another activity within this app.
        /// <summary>
        /// OnSleep clears it before its try block and OnResume sets it first, so the flag changes
        /// even if the rest of either handler fails.
        /// </summary>
        public static bool IsAppInForeground = true;
        /// <summary>
        /// Holds the token of the newest pending disconnect timer. StartXMPPDisconnectTimer writes
        /// a fresh GUID, and each timer disconnects only if the token is still its own. OnResume
        /// writes an empty string, which no pending timer matches.
        /// </summary>
        public static string MostRecentBackgroundDisconnectTimerID = string.Empty;
        /// <summary>
        /// Built once per process in the constructor from the device name, with filtered characters
        /// and a cap of 32 characters.
        /// </summary>
        public static string XmppResourceName = string.Empty;

        /// <summary>
        /// Defaults to true and is overwritten in the constructor: false on Android and UWP, true
        /// on iOS.
        /// </summary>
        public static bool UseCircleImages = true;
        public static bool iOSIsNavbarTransparent = true;
        public static bool DisplayConnectingIndicator = true; // DISPLAY CONNECTING, then RECONNECTING.
        public static Thickness iOSNavPagePadding = 0;
        public static double iOSStatusBarHeight = 0;
        public static double iOSNavBarHeight = 0;
        public static double iOSBottomHeight = 0;
        public static double iOSNarrowNavBarHeight = 45;
        public static double iOS4InchsScreenHeight = 568; // NOTE - iOS iPHONE 5 or 5S Screen Height
        
        /// <summary>
        /// Runs the synchronous setup and then calls Initialize without awaiting it. Initialize is
        /// async void, so the constructor can return before MainPage is set if a one-time fix
        /// awaits the device contact book and that read does not finish at once.
        /// </summary>
        public App()
        {
            try
            {
                // ONLY create this name ONCE, otherwise XMPP might connect with a
                // different resource name, where it will not remember MUC participants.
                if (int.TryParse(Settings.AppLaunchCount, out int appLaunchCount))
                {
                    // A stored "4" becomes "5". If the stored value does not parse as an int, for
                    // example when it is empty, it is neither incremented nor rewritten.
                    appLaunchCount++;
                    Settings.AppLaunchCount = appLaunchCount.ToString();
                }
                // Keeps only letters, digits, whitespace and hyphens, then turns each space into a
                // hyphen. The device name "My Phone_2 (A)" becomes "My Phone2 A" and then
                // "My-Phone2-A". A null device name or an unregistered IDeviceInformation throws
                // here, lands in the catch and leaves the name empty.
                XmppResourceName = new string(Array.FindAll<char>(DependencyService.Get<IDeviceInformation>().GetDeviceNameAndModel().ToCharArray(),
                                  (c => (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-')))).Replace(' ', '-');
                // Names longer than 32 characters are cut to their first 32. Shorter names are
                // kept as they are.
                if (XmppResourceName.Length > 32)
                {
                    XmppResourceName = XmppResourceName.Substring(0, 32);
                }
                // Android also switches the soft keyboard mode to resize the window. Platforms
                // outside these three cases keep the field defaults: circle images on and a tab
                // bar height of 0.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
                        UseCircleImages = false;
                        TabBarHeight = 56;
                        break;
                    case Device.iOS:
                        UseCircleImages = true;
                        break;
                    case Device.UWP:
                        UseCircleImages = false;
                        TabBarHeight = 64;
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged. Instance is still set and Initialize still runs,
                // keeping whatever part of the resource name and platform defaults was set before
                // the exception.
                LogManager.Instance.Log("App - Constructor ERROR: " + ex.Message);
            }
            
            Instance = this;
            
            Initialize();

            
        }

        private void Test()
        {
     
        }        

        /// <summary>
        /// Loads persisted state and shows the first page. The order is: database, user and rating;
        /// the XMPP helper; the one-time fixes, language and resources; and last the tabbed helper
        /// and the first page, which use the data and styles prepared earlier. Any exception is
        /// logged and stops the rest of the chain, so a failure before LoadInitialPage means this
        /// method sets no MainPage.
        /// </summary>
        public async void Initialize()
        {
            try
            {
                ElroniaDB = new ElroniaDatabase();

                User = ElroniaDB.GetUser();
                AppRating = ElroniaDB.GetAppRating();

                // On a first launch, or with a database that has no rating row, a default
                // AppRating is created and saved right away so later reads find it.
                if (AppRating == null)
                {
                    AppRating = new AppRating();
                    ElroniaDB.AddAppRating(AppRating);
                }

                XmppHelper = DependencyService.Get<IXMPPHelper>();

                // The fixes read User and ElroniaDB, so both must be loaded first. They also
                // finish before any page is built, so pages see repaired data.
                await PerformOneTimeFixes();
                // The language is applied after the fixes and before the resource dictionary and
                // the first page are built.
                HandleLocalization();
                InitializeResourceDictionary();

                // Created only after the resources exist and before LoadInitialPage, which calls
                // InitializeMainPage on it when a stored user exists.
                TabbedPageHelper = new MainTabbedPageHelper();

                // A saved FCM token is handed to PushNotificationManager along with the FCM
                // provider name. With no token, or one made only of whitespace, neither value is
                // set here.
                if (!string.IsNullOrWhiteSpace(Settings.FcmToken))
                {
                    PushNotificationManager.Instance.RegistrationId = Settings.FcmToken;
                    PushNotificationManager.Instance.SetPushProviderName(PushProvider.FCM);
                }

                LoadInitialPage();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - Initialize ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the first screen from the stored user. No user means a registration or login
        /// page wrapped in a NavigationPage; any stored user means the main tabs. On a platform
        /// outside the three cases, page stays null and MainPage is set to null.
        /// </summary>
        private void LoadInitialPage()
        {
            try
            {
                if (User == null)
                {
                    NavigationPage page = null;
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            page = new NavigationPage(new NewRegistrationPage(null, null));
                            // Only Android sets bar colors here, parsed from hex strings held by
                            // Strings.Instance. iOS and UWP keep the NavigationPage defaults.
                            page.BarBackgroundColor = Color.FromHex(Strings.Instance.NavBarColor);
                            page.BarTextColor = Color.FromHex(Strings.Instance.NavBarTextColor);
                            break;
                        case Device.iOS:
                            page = new NavigationPage(new NewRegistrationPage(null, null));
                            break;
                        case Device.UWP:
                            // UWP opens a QR-code login page instead of the registration page used
                            // on Android and iOS.
                            page = new NavigationPage(new ScanQRLoginPage_UWP());
                            break;
                    }
                    MainPage = page;
                }
                else
                {
                    // Runs before InitializeMainPage, so no screen built there sees a message
                    // still marked as uploading.
                    FixImagesAndFilesInUploadingState();
                    TabbedPageHelper.InitializeMainPage();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - LoadInitialPage ERROR: " + ex.Message);
            }
        }

        // This method takes care of the scenario where the app gets killed while an upload
        // is in progress.  When the app is restarted, any uploads that the ChatRoom was trying
        // to do need to be marked as failed, or else it might look like the app is still trying to do them.
        private void FixImagesAndFilesInUploadingState()
        {
            try
            {
                // Each stuck message gets ImageState Fail and is written back with AddMessage, one
                // at a time. If an exception occurs partway through, the loop stops: earlier
                // messages stay saved as failed and later ones are unchanged.
                var imagesStuckInUploadingState = ElroniaDB.GetImagesAndFilesStuckInUploadingState();

                foreach (var chatMessage in imagesStuckInUploadingState)
                {
                    chatMessage.ImageState = ChatImageUploadState.Fail;
                    ElroniaDB.AddMessage(chatMessage);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - FixImagesAndFilesInUploadingState ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stores the metrics given by the caller in the statics, then publishes four derived
        /// values as resources for XAML lookups. The statics are written before the resources, so
        /// they hold the new values even if a resource Add fails and is logged.
        /// </summary>
        public void SetScreenDimensions(double density, double width, double height, double widthPx, double heightPx, double statusBarHeight, double statusBarHeightPx, double navBarHeight, double navBarHeightPx)
        {
            try
            {
                Density = density;
                ScreenWidth = width;
                ScreenHeight = height;
                ScreenWidthPx = widthPx;
                ScreenHeightPx = heightPx;
                StatusBarHeight = statusBarHeight;
                StatusBarHeightPx = statusBarHeightPx;
                NavBarHeight = navBarHeight;
                NavBarHeightPx = navBarHeightPx;

                // These keys go into Current.Resources. InitializeResourceDictionary replaces the
                // whole dictionary, so keys added here before it runs are dropped. Its iOS and UWP
                // branches then add the same four keys again from the stored statics.
                Current.Resources.Add("screenWidth", ScreenWidth);
                Current.Resources.Add("screenHeight", ScreenHeight);
                // Chat bubbles may use at most 85 percent of the screen width: a width of 360
                // gives 306.
                Current.Resources.Add("maxChatBubbleWidth", ScreenWidth * .85);
                // A rectangle from the origin that spans the full ScreenWidth by ScreenHeight,
                // used as the bounds of a full-screen overlay.
                Current.Resources.Add("fullScreenOverlay", new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - SetScreenDimensions ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the app-wide ResourceDictionary that pages look up by key. Brand colors come
        /// first, then platform-specific sizes and button and label styles, and last a circle
        /// transformation for cached images that reads two keys every branch adds. Any exception,
        /// such as a duplicate key or a failed cast, is logged and leaves the dictionary partly
        /// filled.
        /// </summary>
        private void InitializeResourceDictionary()
        {
            
            try
            {

                // Shared by every platform under the key RegistrationPageContainer: full width, 12
                // units between children, no margin and 16 units of padding on all sides.
                var registerStackLayoutStyle = new Style(typeof(StackLayout))
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = StackLayout.HorizontalOptionsProperty,
                            Value = LayoutOptions.FillAndExpand
                        },
                        new Setter
                        {
                            Property = StackLayout.SpacingProperty,
                            Value = 12
                        },
                        new Setter
                        {
                            Property = StackLayout.MarginProperty,
                            Value = 0
                        },
                        new Setter
                        {
                            Property = StackLayout.PaddingProperty,
                            Value = 16
                        }
                    }
                };

                // A fresh dictionary replaces whatever the app had, including keys added earlier
                // by SetScreenDimensions. Each key below therefore goes into an empty dictionary,
                // and adding any key twice would throw.
                this.Resources = new ResourceDictionary();
                this.Resources.Add("AccentColor", Color.FromHex(Strings.Instance.AccentColor));
                this.Resources.Add("BrandColor", Color.FromHex(Strings.Instance.BrandColor));
                this.Resources.Add("BrandColorDark", Color.FromHex(Strings.Instance.BrandColorDark));
                this.Resources.Add("BrandColorMediumLight", Color.FromHex(Strings.Instance.BrandColorMediumLight));
                this.Resources.Add("BrandColorLight", Color.FromHex(Strings.Instance.BrandColorLight));
                this.Resources.Add("ConfirmationColor", Color.FromHex(Strings.Instance.ConfirmationColor));
                this.Resources.Add("CancelColor", Color.FromHex(Strings.Instance.CancelColor));
                this.Resources.Add("LightTextColor", Color.FromHex(Strings.Instance.LightTextColor));
                this.Resources.Add("EntryPlaceholderColor", Color.FromHex(Strings.Instance.EntryPlaceholderColor));
                this.Resources.Add("LatestMessageTextColor", Color.FromHex(Strings.Instance.LatestMessageTextColor));
                this.Resources.Add("LatestMessageTimeColor", Color.FromHex(Strings.Instance.LatestMessageTimeColor));
                this.Resources.Add("LatestMessageDraftTextColor", Color.FromHex(Strings.Instance.LatestMessageDraftTextColor));
                this.Resources.Add("SeparatorColor", Color.FromHex(Strings.Instance.SeparatorColor));
                // The separator color is published under two keys with the same value, so a lookup
                // by either name finds it.
                this.Resources.Add("separatorLineColor", Color.FromHex(Strings.Instance.SeparatorColor));
                this.Resources.Add("AlertBackgroundColor", Color.FromHex(Strings.Instance.AlertBackgroundColor));
                this.Resources.Add("AlertIconColor", Color.FromHex(Strings.Instance.AlertIconColor));
                this.Resources.Add("AlertTextColor", Color.FromHex(Strings.Instance.AlertTextColor));
                this.Resources.Add("TableSeparatorColor", Color.FromHex(Strings.Instance.TableSeparatorColor));
                this.Resources.Add("SettingsCellPadding", new Thickness(16, 12));
                this.Resources.Add("RegistrationPageContainer", registerStackLayoutStyle);

                // The window background color comes from the platform service instead of from
                // Strings.Instance.
                this.Resources.Add("MainWindowBackgroundColor", DependencyService.Get<ISpecificPlatformFunctions>().GetWindowBackgroundColor());

                Style buttonStyle;
                Style flatButtonStyle;
                Style viewCellLabelStyle;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        // Raised accent button: white text on the accent color, corner radius 2,
                        // elevation 2, at least 88 wide and 36 high, all caps, with a margin of 8.
                        // The flat style below keeps the size and caps but uses accent text on a
                        // transparent background, with no elevation and no corner radius.
                        buttonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.White
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.CornerRadiusProperty,
                                    Value = 2
                                },
                                new Setter
                                {
                                    Property = Button.FontSizeProperty,
                                    Value = 14
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.IsAllCapsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = VisualElement.MinimumWidthRequestProperty,
                                    Value = 88
                                },
                                new Setter
                                {
                                    Property = VisualElement.HeightRequestProperty,
                                    Value = 36
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.PaddingProperty,
                                    Value = new Thickness(8, 0)
                                },
                                new Setter
                                {
                                    Property = View.MarginProperty,
                                    Value = new Thickness(8)
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.ElevationProperty,
                                    Value = 2d
                                },
                            }
                        };

                        flatButtonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = Button.CornerRadiusProperty,
                                    Value = 0
                                },
                                new Setter
                                {
                                    Property = Button.FontSizeProperty,
                                    Value = 14
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.IsAllCapsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = VisualElement.MinimumWidthRequestProperty,
                                    Value = 88
                                },
                                new Setter
                                {
                                    Property = VisualElement.HeightRequestProperty,
                                    Value = 36
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.PaddingProperty,
                                    Value = new Thickness(8, 0)
                                },
                                new Setter
                                {
                                    Property = View.MarginProperty,
                                    Value = new Thickness(8)
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.ElevationProperty,
                                    Value = 0
                                },
                            }
                        };

                        // Label styled as a text button inside a cell: accent text on a
                        // transparent background, all caps with UseFakeBoldText, left-aligned and
                        // vertically centered, 36 high, with IgnoreCustomEvents set to true.
                        viewCellLabelStyle = new Style(typeof(CustomRenderers.ExtendedLabel))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Label.TextColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Label.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = Label.FontSizeProperty,
                                    Value = 14d
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.IsAllCapsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.PaddingProperty,
                                    Value = new Thickness(16, 0)
                                },
                                new Setter
                                {
                                    Property = View.MarginProperty,
                                    Value = new Thickness(6)
                                },
                                new Setter
                                {
                                    Property = VisualElement.HeightRequestProperty,
                                    Value = 36
                                },
                                new Setter
                                {
                                    Property = View.HorizontalOptionsProperty,
                                    Value = LayoutOptions.StartAndExpand
                                },
                                new Setter
                                {
                                    Property = View.VerticalOptionsProperty,
                                    Value = LayoutOptions.CenterAndExpand
                                },
                                new Setter
                                {
                                    Property = Label.HorizontalTextAlignmentProperty,
                                    Value = TextAlignment.Start
                                },
                                new Setter
                                {
                                    Property = Label.VerticalTextAlignmentProperty,
                                    Value = TextAlignment.Center
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.IgnoreCustomEventsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.UseFakeBoldTextProperty,
                                    Value = true
                                }
                            }
                        };

                        this.Resources.Add("ButtonStyle", buttonStyle);
                        this.Resources.Add("FlatButtonStyle", flatButtonStyle);
                        this.Resources.Add("ViewCellLabelButtonStyle", viewCellLabelStyle);
                        // The sizes carry the d suffix because later code unboxes them with a
                        // (double) cast, which throws InvalidCastException on a boxed int.
                        // AvatarSize is read that way two lines below, and CachedImageBorderSize
                        // at the end of this method.
                        this.Resources.Add("PhoneEntryTextSize", 24d);
                        this.Resources.Add("CachedImageBorderSize", 0d);
                        this.Resources.Add("CachedImageBorderColor", "#ababab");
                        this.Resources.Add("LargeAvatarSize", 72d);
                        this.Resources.Add("AvatarSize", 40d);
                        this.Resources.Add("SmallAvatarSize", 40d);
                        this.Resources.Add("ListItemTextSize", 16d);
                        this.Resources.Add("ListItemTextDetailSize", 14d);
                        this.Resources.Add("CellVerticalPadding", 16d);
                        // Android uses the full avatar size as the border radius, so AvatarSize 40
                        // gives 40f and SmallAvatarSize 40 also gives 40f. The values are read
                        // back through Current.Resources, so AvatarSize must already be found
                        // there.
                        this.Resources.Add("AvatarBorderRadius", (float)(double)Current.Resources["AvatarSize"]);
                        this.Resources.Add("SmallAvatarBorderRadius", (float)(double)Current.Resources["SmallAvatarSize"]);

                        break;
                    case Device.iOS:
                        // Screens taller than 667 units get the larger sizes. A height of 812
                        // gives AvatarSize 56, while a height of exactly 667, or 0 when
                        // SetScreenDimensions has not run yet, gives 48. ScreenHeight is the
                        // stored static, not a live measurement.
                        if (ScreenHeight > 667)
                        {
                            this.Resources.Add("LargeAvatarSize", 80d);
                            this.Resources.Add("AvatarSize", 56d);
                            this.Resources.Add("SmallAvatarSize", 44d);
                            this.Resources.Add("ListItemTextSize", 17d);
                            this.Resources.Add("ListItemTextDetailSize", 15d);
                            this.Resources.Add("PhoneEntryTextSize", 17d);
                            this.Resources.Add("CellVerticalPadding", 16d);
                        }
                        else
                        {
                            this.Resources.Add("LargeAvatarSize", 72d);
                            this.Resources.Add("AvatarSize", 48d);
                            this.Resources.Add("SmallAvatarSize", 44d);
                            this.Resources.Add("ListItemTextSize", 16d);
                            this.Resources.Add("ListItemTextDetailSize", 14d);
                            this.Resources.Add("PhoneEntryTextSize", 16d);
                            this.Resources.Add("CellVerticalPadding", 12d);
                        }
                        // iOS halves the size for the radius: AvatarSize 56 gives 28f, 48 gives
                        // 24f, and SmallAvatarSize 44 gives 22f.
                        this.Resources.Add("AvatarBorderRadius", (float)((double)Current.Resources["AvatarSize"] / 2));
                        this.Resources.Add("SmallAvatarBorderRadius", (float)((double)Current.Resources["SmallAvatarSize"] / 2));

                        // The size keys are added above the styles because these setters read
                        // ListItemTextSize from this.Resources. Creating the styles first would
                        // throw KeyNotFoundException. Each setter holds the value read at this
                        // moment, 17 or 16.
                        buttonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.White
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.FontSizeProperty,
                                    Value = this.Resources["ListItemTextSize"]
                                },
                                new Setter
                                {
                                    Property = Button.FontAttributesProperty,
                                    Value = FontAttributes.Bold
                                },
                                new Setter
                                {
                                    Property = Button.HeightRequestProperty,
                                    Value = 44
                                },
                                new Setter
                                {
                                    Property = Button.MarginProperty,
                                    Value = 0
                                }
                            }
                        };

                        flatButtonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = Button.FontSizeProperty,
                                    Value = this.Resources["ListItemTextSize"]
                                },
                                new Setter
                                {
                                    Property = Button.FontAttributesProperty,
                                    Value = FontAttributes.Bold
                                },
                                new Setter
                                {
                                    Property = Button.HeightRequestProperty,
                                    Value = 44
                                },
                                new Setter
                                {
                                    Property = Button.MarginProperty,
                                    Value = 0
                                }
                            }
                        };

                        viewCellLabelStyle = new Style(typeof(CustomRenderers.ExtendedLabel))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Label.TextColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Label.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = Label.HeightRequestProperty,
                                    Value = 44
                                },
                                new Setter
                                {
                                    Property = Label.FontSizeProperty,
                                    Value = this.Resources["ListItemTextSize"]
                                },
                                new Setter
                                {
                                    Property = Label.HorizontalOptionsProperty,
                                    Value = LayoutOptions.FillAndExpand
                                },
                                new Setter
                                {
                                    Property = Label.VerticalOptionsProperty,
                                    Value = LayoutOptions.CenterAndExpand
                                },
                                new Setter
                                {
                                    Property = Label.VerticalTextAlignmentProperty,
                                    Value = TextAlignment.Center
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.IgnoreCustomEventsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.PaddingProperty,
                                    Value = new Thickness(16, 0)
                                }
                            }
                        };

                        this.Resources.Add("ButtonStyle", buttonStyle);
                        this.Resources.Add("FlatButtonStyle", flatButtonStyle);
                        this.Resources.Add("ViewCellLabelButtonStyle", viewCellLabelStyle);
                        // iOS adds the screen-size keys itself from the statics. A ScreenWidth of
                        // 375 gives a maxChatBubbleWidth of 318.75.
                        this.Resources.Add("screenWidth", ScreenWidth);
                        this.Resources.Add("screenHeight", ScreenHeight);
                        this.Resources.Add("maxChatBubbleWidth", ScreenWidth * .85);
                        this.Resources.Add("fullScreenOverlay", new Rectangle(0, 0, ScreenWidth, ScreenHeight));
                        // iOS draws a 4-unit border around circle-cropped images, in the color
                        // string added on the next line. Android adds 0, so its circles get no
                        // border.
                        this.Resources.Add("CachedImageBorderSize", 4d);
                        this.Resources.Add("CachedImageBorderColor", "#ababab");
                        break;
                    case Device.UWP:
                        // UWP sizes depend on the device idiom: Desktop gets 80, 56 and 44, any
                        // other idiom gets 72, 48 and 40. List text sizes are 16 and 14 either
                        // way, and the radius is the full avatar size, as on Android.
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            this.Resources.Add("LargeAvatarSize", 80d);
                            this.Resources.Add("AvatarSize", 56d);
                            this.Resources.Add("SmallAvatarSize", 44d);
                        }
                        else
                        {
                            this.Resources.Add("LargeAvatarSize", 72d);
                            this.Resources.Add("AvatarSize", 48d);
                            this.Resources.Add("SmallAvatarSize", 40d);
                        }
                        this.Resources.Add("AvatarBorderRadius", (float)(double)Current.Resources["AvatarSize"]);
                        this.Resources.Add("SmallAvatarBorderRadius", (float)(double)Current.Resources["SmallAvatarSize"]);
                        this.Resources.Add("ListItemTextSize", 16d);
                        this.Resources.Add("ListItemTextDetailSize", 14d);
                        this.Resources.Add("CellVerticalPadding", 12d);

                        // Square accent button with a border 2 units wide in the accent color and
                        // padding of 8 by 4. The flat style below keeps the border width but sets
                        // no border color.
                        buttonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.White
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.CornerRadiusProperty,
                                    Value = 0
                                },
                                new Setter
                                {
                                    Property = Button.BorderWidthProperty,
                                    Value = 2
                                },
                                new Setter
                                {
                                    Property = Button.BorderColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.MarginProperty,
                                    Value = 0
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.PaddingProperty,
                                    Value = new Thickness(8, 4)
                                }
                            }
                        };

                        flatButtonStyle = new Style(typeof(CustomRenderers.ExtendedButton))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Button.TextColorProperty,
                                    Value = Color.FromHex(Strings.Instance.AccentColor)
                                },
                                new Setter
                                {
                                    Property = Button.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = Button.CornerRadiusProperty,
                                    Value = 0
                                },
                                new Setter
                                {
                                    Property = Button.BorderWidthProperty,
                                    Value = 2
                                },
                                new Setter
                                {
                                    Property = Button.MarginProperty,
                                    Value = 0
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedButton.PaddingProperty,
                                    Value = new Thickness(8, 4)
                                }
                            }
                        };

                        // Label placed at the start with centered text, 44 high, with padding of
                        // 16 by 12. Unlike the Android and iOS styles, it sets no text color and
                        // no font size.
                        viewCellLabelStyle = new Style(typeof(CustomRenderers.ExtendedLabel))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    Property = VisualElement.BackgroundColorProperty,
                                    Value = Color.Transparent
                                },
                                new Setter
                                {
                                    Property = View.HorizontalOptionsProperty,
                                    Value = LayoutOptions.Start
                                },
                                new Setter
                                {
                                    Property = View.VerticalOptionsProperty,
                                    Value = LayoutOptions.CenterAndExpand
                                },
                                new Setter
                                {
                                    Property = Label.HorizontalTextAlignmentProperty,
                                    Value = TextAlignment.Center
                                },
                                new Setter
                                {
                                    Property = Label.VerticalTextAlignmentProperty,
                                    Value = TextAlignment.Center
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.IgnoreCustomEventsProperty,
                                    Value = true
                                },
                                new Setter
                                {
                                    Property = VisualElement.HeightRequestProperty,
                                    Value = 44
                                },
                                new Setter
                                {
                                    Property = CustomRenderers.ExtendedLabel.PaddingProperty,
                                    Value = new Thickness(16, 12)
                                }
                            }
                        };

                        this.Resources.Add("ButtonStyle", buttonStyle);
                        this.Resources.Add("FlatButtonStyle", flatButtonStyle);
                        this.Resources.Add("ViewCellLabelButtonStyle", viewCellLabelStyle);
                        this.Resources.Add("screenWidth", ScreenWidth);
                        this.Resources.Add("screenHeight", ScreenHeight);
                        this.Resources.Add("maxChatBubbleWidth", ScreenWidth * .85);
                        this.Resources.Add("fullScreenOverlay", new Rectangle(0, 0, ScreenWidth, ScreenHeight));
                        this.Resources.Add("PhoneEntryTextSize", 18d);
                        this.Resources.Add("CachedImageBorderSize", 4d);
                        this.Resources.Add("CachedImageBorderColor", "#ababab");
                        break;
                }

                // Runs after the switch and reads two keys that each of the three cases adds. The
                // casts must match the types added above: a double for the border size and a
                // string for the color. On a platform outside the three cases the lookup throws,
                // the error is logged, and no transformation is added.
                this.Resources.Add("FFCircleTransformation", new CircleTransformation((double)this.Resources["CachedImageBorderSize"], (string)this.Resources["CachedImageBorderColor"]));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - InitializeResourceDictionary ERROR: " + ex.Message);
            }
        }        

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
        }

        protected override void OnStart()
        {
        }

        /// <summary>
        /// Runs when the app goes to the background. For a stored user the current chat draft is
        /// saved first, then each platform does its own work. Android and UWP set
        /// IsInAnotherActivity and reset the badge count. Android and iOS start a disconnect timer
        /// of 150 seconds. UWP starts no timer.
        /// </summary>
        protected override void OnSleep()
        {
            IsAppInForeground = false;

            try
            {
                if (User != null)
                {
                    ChatManager.Instance.UpdateDraftTextAndSaveToDatabase();
                }

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        IsInAnotherActivity = true;
                        DependencyService.Get<IPushNotification>().ResetBadgeCount();
                        // The connection is dropped 150 seconds after sleep unless OnResume, or a
                        // later sleep, changes MostRecentBackgroundDisconnectTimerID first.
                        StartXMPPDisconnectTimer(TimeSpan.FromSeconds(150));
                        break;
                    case Device.UWP:
                        IsInAnotherActivity = true;
                        // The below line cleans up toast notifications for UWP.
                        DependencyService.Get<IPushNotification>().ResetBadgeCount();
                        break;
                    case Device.iOS:
                        StartXMPPDisconnectTimer(TimeSpan.FromSeconds(150));
                        break;
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - OnSleep ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses OnSleep: the foreground flag goes back on, pending disconnect timers are
        /// voided, the draft is cleared for a stored user, and HandleAppResume runs last.
        /// </summary>
        protected override void OnResume()
        {
            IsAppInForeground = true;

            MostRecentBackgroundDisconnectTimerID = string.Empty; // Cancels XMPP disconnection timers.

            if (User != null)
            {
                ChatManager.Instance.ClearDraftTextAndSaveToDatabase(); 
            }
            
            HandleAppResume();
        }

        /// <summary>
        /// Arms a one-shot timer that disconnects XMPP unless a newer call or a resume has replaced
        /// its token. Each call stores a new GUID, and the closure keeps its own copy. Example:
        /// sleep at 0 s stores A, resume at 60 s clears it, and sleep at 100 s stores B. At 150 s
        /// timer A fires, sees B and does nothing. At 250 s timer B disconnects.
        /// </summary>
        private void StartXMPPDisconnectTimer(TimeSpan timeUntilDisconnect)
        {
            try
            {
                // With no stored user, or one that is not yet registered, no timer starts and the
                // existing ID is left unchanged.
                if (User == null || !User.IsRegistered)
                {
                    return;
                }

                MostRecentBackgroundDisconnectTimerID = Guid.NewGuid().ToString();
                var thisDisconnectTimerID = MostRecentBackgroundDisconnectTimerID;

                Device.StartTimer(timeUntilDisconnect, () =>
                {
                    try
                    {
                        if (thisDisconnectTimerID == MostRecentBackgroundDisconnectTimerID)
                        {
                            App.XmppHelper?.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Returning false makes Device.StartTimer stop after this single run, so each
                    // timer fires at most once.
                    return false;
                });                
            }
            catch (Exception)
            {
            }            
        }

        /// <summary>
        /// Clears IsInAnotherActivity. For a registered user with a resolved helper, it also sends
        /// an empty message through XmppHelper. Anyone else only gets the flag cleared.
        /// </summary>
        private void HandleAppResume()
        {
            try
            {
                IsInAnotherActivity = false;

                if (User != null && User.IsRegistered && XmppHelper != null)
                {
                    XmppHelper.SendEmptyMessage();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - HandleAppResume ERROR: " + ex.Message);
            }            
        }

        /// <summary>
        /// Applies the saved language setting through Utils.SetCurrentLanguage, passing false as
        /// its second argument. On failure the error is logged and startup continues with whatever
        /// language was active.
        /// </summary>
        private void HandleLocalization()
        {
            try
            {
                Utils.SetCurrentLanguage(Settings.LanguageSetting, false);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - HandleLocalization ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies stored data migrations once each, tracked by flags on a single OneTimeFixes
        /// record. A fix runs only while its flag is false. Most fixes have their own try and set
        /// their flag only after their work completes, so a fix that throws stays false and runs
        /// again on the next launch, while later fixes still run. Changed flags are written
        /// together at the end, and the method returns true on every path.
        /// </summary>
        private async Task<bool> PerformOneTimeFixes()
        {
            try
            {
                var fixes = ElroniaDB.GetOneTimeFixes();

                // No record yet, as on a first install: a new one with id 0 is used and saved at
                // the end if any fix marks itself done.
                if (fixes == null)
                {
                    fixes = new OneTimeFixes { id = 0 };
                }

                // Stays false when every flag was already set, so a database that is up to date is
                // not written.
                bool needToSave = false;

                if (!fixes.DidConvertElroniaContactToElroniaContact2)
                {
                    try
                    {
                        // Each contact from the older table is force-inserted into the
                        // ElroniaContact2 table. An empty or null result still counts as done.
                        var originalElroniaContacts = ElroniaDB.GetOriginalContacts();

                        if (originalElroniaContacts != null && originalElroniaContacts.Count() > 0)
                        {
                            for (int i = 0; i < originalElroniaContacts.Count(); i++)
                            {
                                ElroniaDB.ForceInsertElroniaContactAsElroniaContact2(originalElroniaContacts.ElementAt(i));
                            }
                        }

                        fixes.DidConvertElroniaContactToElroniaContact2 = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR CONVERTING ELRONIACONTACT TO ELRONIACONTACT2: " + ex.ToString());
                    }
                }

                // Unlike most fixes, the user check is part of the condition here. With no stored
                // user the flag stays false, and the fix waits for a launch where a user exists.
                if (!fixes.IsCountryCodeProblemFixed && User != null)
                {
                    try
                    {
                        FriendManager.Instance.RemoveContactsWithoutCountryCode();
                        fixes.IsCountryCodeProblemFixed = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - PerformOneTimeFixes ERROR FIXING COUNTRY CODE PROBLEM: " + ex.Message);
                    }
                }

                if (!fixes.IsElroniaInfoChatRoomFeatureAdded)
                {
                    try
                    {
                        ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetElroniaInfoChatRoom());
                        fixes.IsElroniaInfoChatRoomFeatureAdded = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - PerformOneTimeFixes ERROR ADDING ELRONIA INFO CHAT ROOM: " + ex.Message);
                    }
                }

                // Replaces both official rooms. Any stored email room, and any room whose bare JID
                // equals Constants.ElroniaUserBareJid, is deleted by id, then fresh rooms from
                // OfficialAccountsManager are added. Deleting first means the stored rooms
                // afterwards come only from the manager's current definitions.
                if (!fixes.IsOfficialAccountsFeatureImproved)
                {
                    try
                    {
                        var emailChatRoomWithIdTypZero = ElroniaDB.GetEmailChatRoom();

                        if (emailChatRoomWithIdTypZero != null)
                        {
                            ElroniaDB.DeleteChatRoom(emailChatRoomWithIdTypZero.id);
                        }

                        ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetEmailChatRoom());

                        var elroniaInfoChatRoomWithIdTypZero = ElroniaDB.GetChatRoomByJidBare(Constants.ElroniaUserBareJid);

                        if (elroniaInfoChatRoomWithIdTypZero != null)
                        {
                            ElroniaDB.DeleteChatRoom(elroniaInfoChatRoomWithIdTypZero.id);
                        }

                        ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetElroniaInfoChatRoom());

                        fixes.IsOfficialAccountsFeatureImproved = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - PerformOneTimeFixes ERROR IMPROVING OFFICIAL ACCOUNTS FEATURE: " + ex.Message);
                    }
                }

                if (!fixes.IsHuaweiProtectedAppInfoChatRoomAdded)
                {
                    try
                    {
                        // The room is added only on Android when the upper-cased device name
                        // contains the given maker string, so the match ignores case. The flag is
                        // set on every platform, so the check is made once per install even on
                        // devices that get no room.
                        if (Device.RuntimePlatform == Device.Android && (DeviceControlManager.Instance.DeviceName.ToUpper().Contains("HUAWEI")))
                        {
                            ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetHuaweiProtectedAppInfoChatRoom());
                        }

                        fixes.IsHuaweiProtectedAppInfoChatRoomAdded = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - PerformOneTimeFixes ERROR ADDING HUAWEI PROTECTED INFO CHAT ROOM: " + ex.Message);
                    }
                }

                if (!fixes.IsXiaoMiStartUpAppInfoChatRoomAdded)
                {
                    try
                    {
                        // Same pattern as the fix above, with a different maker string and a
                        // different room.
                        if (Device.RuntimePlatform == Device.Android && (DeviceControlManager.Instance.DeviceName.ToUpper().Contains("XIAOMI")))
                        {
                            ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetXiaoMiStartUpAppInfoChatRoom());
                        }

                        fixes.IsXiaoMiStartUpAppInfoChatRoomAdded = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - PerformOneTimeFixes ERROR ADDING XIAO MI PUSH NOTIFICATION CHAT ROOM: " + ex.Message);
                    }
                }

                if (!fixes.IsGroupChatHistoryChatRoomAdded)
                {
                    try
                    {
                        ElroniaDB.AddChatRoom(OfficialAccountsManager.Instance.GetGroupChatHistoryChatRoom());
                        fixes.IsGroupChatHistoryChatRoomAdded = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR ADDING GROUP CHAT HISTORY CHAT ROOM: " + ex.Message);
                    }
                }

                // Renames rooms that still carry a phone number as their title. For each room, the
                // first contact whose BareJid equals the room's FriendJidBare is found. If the
                // room name equals that contact's MobileNumber, it becomes the contact's
                // DisplayName. A room named "5551234" whose contact has that number takes the
                // display name; rooms with any other name are left alone.
                if (!fixes.IsChatRoomNameIssueFixed)
                {
                    try
                    {
                        var chatRooms = ElroniaDB.GetChatRooms();
                        var elroniaContacts = ElroniaDB.GetContacts();

                        if (chatRooms.Count() > 0 && elroniaContacts.Count() > 0)
                        {
                            foreach (var chatRoom in chatRooms)
                            {
                                var contact = elroniaContacts.Where(x => x.BareJid == chatRoom.FriendJidBare).FirstOrDefault();

                                if (contact != null)
                                {
                                    if (chatRoom.RoomName == contact.MobileNumber)
                                    {
                                        chatRoom.RoomName = contact.DisplayName;
                                        ElroniaDB.AddChatRoom(chatRoom);
                                    }
                                }
                            }
                        }

                        fixes.IsChatRoomNameIssueFixed = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR FIXING CHAT ROOM NAME ISSUE: " + ex.Message);
                    }
                }

                // Messages stored under chat room id 0 are moved to the room whose FriendJidBare
                // equals the message's FromJidBare, and each is saved with its new ChatRoomId.
                // With no id-0 messages, only the flag changes.
                if (!fixes.IsChatMessageIdIssueFixed)
                {
                    try
                    {
                        var chatMessages = ElroniaDB.GetChatMessages(0);

                        if (chatMessages.Count() > 0)
                        {
                            var chatRooms = ElroniaDB.GetChatRooms();

                            foreach (var chatRoom in chatRooms)
                            {
                                var chatMessagesForRoom = chatMessages.Where(x => x.FromJidBare == chatRoom.FriendJidBare);

                                foreach (var chatMessage in chatMessagesForRoom)
                                {
                                    chatMessage.ChatRoomId = chatRoom.id;
                                    ElroniaDB.AddMessage(chatMessage);
                                }
                            }

                            // Runs after every move has been saved. Any message still under id 0,
                            // such as one whose sender has no matching room, is deleted here.
                            ElroniaDB.DeleteChatMessagesByChatRoomId(0);
                        }

                        fixes.IsChatMessageIdIssueFixed = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR FIXING CHAT MESSAGE ID ISSUE: " + ex.Message);
                    }
                }

                // Turns on the auto-rejoin setting and the static flag so group chats are rejoined
                // later in the session. With no stored user, only the fix flag is set.
                if (!fixes.DidRejoinGroupsFromXmppList)
                {
                    try
                    {
                        if (User != null)
                        {
                            Settings.AutoRejoinGroupChatsSetting = true;
                            ShouldRejoinPreviousGroupChats = true;
                        }

                        fixes.DidRejoinGroupsFromXmppList = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR SETTING AUTO REJOIN GROUPS FLAG TO TRUE: " + ex.Message);
                    }
                }

                // Marks the stored user's email as not synced and saves the user, so
                // IsEmailSyncedWithSpread reads false afterwards. With no stored user, only the
                // fix flag is set.
                if (!fixes.DidResyncEmailWithSpread)
                {
                    try
                    {
                        if (User != null)
                        {
                            User.IsEmailSyncedWithSpread = false;
                            ElroniaDB.AddUser(User);
                        }

                        fixes.DidResyncEmailWithSpread = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR SETTING RESYNC EMAIL WITH SPREAD FLAG TO TRUE: " + ex.Message);
                    }
                }

                // Reads the device contact book with ReadContactsFromDevice(false) and copies each
                // entry's Alias onto the stored contact with the same BareJid. This await is one
                // place where this method, and so Initialize, can pause. It is reached only when a
                // user and at least one stored contact exist.
                if (!fixes.DidAddAliasToExistingContacts)
                {
                    try
                    {
                        if (User != null)
                        {
                            var elroniaContacts = ElroniaDB.GetContacts();

                            if (elroniaContacts.Count() > 0)
                            {
                                var contactsWithAliasFromContactBook = await DeviceControlManager.Instance.ReadContactsFromDevice(false);

                                foreach (var aliasForContact in contactsWithAliasFromContactBook)
                                {
                                    // Only the first stored contact with a matching BareJid is
                                    // updated and saved. Device entries with no stored match are
                                    // skipped.
                                    var elroniaContact = elroniaContacts.Where(x => x.BareJid == aliasForContact.BareJid).FirstOrDefault();

                                    if (elroniaContact != null)
                                    {
                                        elroniaContact.Alias = aliasForContact.Alias;
                                        ElroniaDB.AddElroniaContact(elroniaContact);
                                    }
                                }
                            }
                        }

                        fixes.DidAddAliasToExistingContacts = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR ADDING ALIAS FROM CONTACT BOOK : " + ex.Message);
                    }
                }

                // Same lookup as the alias fix, but it keeps only device entries whose
                // ContactBookEmail is not blank and copies that email onto the matching stored
                // contact.
                if (!fixes.DidAddContactBookEmails)
                {
                    try
                    {
                        if (User != null)
                        {
                            var elroniaContacts = ElroniaDB.GetContacts();

                            if (elroniaContacts.Count() > 0)
                            {
                                var contacsWithEmailFromContactBook = (await DeviceControlManager.Instance.ReadContactsFromDevice(false)).Where(x => !string.IsNullOrWhiteSpace(x.ContactBookEmail));

                                foreach (var contactWithEmail in contacsWithEmailFromContactBook)
                                {
                                    var elroniaContact = elroniaContacts.Where(x => x.BareJid == contactWithEmail.BareJid).FirstOrDefault();

                                    if (elroniaContact != null)
                                    {
                                        elroniaContact.ContactBookEmail = contactWithEmail.ContactBookEmail;
                                        ElroniaDB.AddElroniaContact(elroniaContact);
                                    }
                                }
                            }
                        }

                        fixes.DidAddContactBookEmails = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR ADDING EMAILS FROM ADDRESS BOOK : " + ex.Message);
                    }
                }

                // Repairs incoming group messages whose TimeStamp does not parse as a long
                // integer, then refreshes the preview of each affected room. The dictionary holds,
                // for each chat room id, the repaired message with the largest timestamp.
                if (!fixes.DidFixZeroTimestampForGroupChats)
                {
                    try
                    {
                        var chatMessages = ElroniaDB.GetAllChatMessages();

                        if (chatMessages != null && chatMessages.Count() > 0)
                        {
                            var latestGroupChatMessageByChatRoomId = new Dictionary<int, ChatMessage>();

                            foreach (var chatMessage in chatMessages)
                            {
                                // WE'RE TRYING TO FIND THE ZERO TIMESTAMP FOR GROUP CHATS.  THIS IS NOT ZERO.
                                if (chatMessage.IsGroupChatMessage && chatMessage.IsIncoming() && !long.TryParse(chatMessage.TimeStamp, out long t))
                                {
                                    // A parseable GroupChatServerTime is turned into the timestamp
                                    // by TimeStampManager. Otherwise a fixed fallback server time
                                    // is written into the message and used instead, so both paths
                                    // give the message a timestamp from GetMucMessageTimeStamp.
                                    if (DateTime.TryParse(chatMessage.GroupChatServerTime, out DateTime parsedServerTime))
                                    {
                                        chatMessage.TimeStamp = TimeStampManager.Instance.GetMucMessageTimeStamp(parsedServerTime);
                                    }
                                    else
                                    {
                                        chatMessage.GroupChatServerTime = "2021-02-10T00:00:00Z";
                                        chatMessage.TimeStamp = TimeStampManager.Instance.GetMucMessageTimeStamp(DateTime.Parse(chatMessage.GroupChatServerTime));
                                    }

                                    ElroniaDB.AddMessage(chatMessage);

                                    try
                                    {
                                        // The first repaired message for a room is stored and the
                                        // loop moves on. Later ones replace it only when their
                                        // timestamp is larger: repaired timestamps 90, 120 and 100
                                        // in one room leave 120. A timestamp that fails long.Parse
                                        // only skips this step for that message, because the inner
                                        // catch logs it and the loop continues.
                                        if (!latestGroupChatMessageByChatRoomId.ContainsKey(chatMessage.ChatRoomId))
                                        {
                                            latestGroupChatMessageByChatRoomId.Add(chatMessage.ChatRoomId, chatMessage);
                                            continue;
                                        }

                                        if (latestGroupChatMessageByChatRoomId.TryGetValue(chatMessage.ChatRoomId, out var previouslyStoredLatestMessageForChatRoom))
                                        {
                                            if (long.Parse(previouslyStoredLatestMessageForChatRoom.TimeStamp) < long.Parse(chatMessage.TimeStamp))
                                            {
                                                latestGroupChatMessageByChatRoomId[chatMessage.ChatRoomId] = chatMessage;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Instance.Log("Error fixing chat room timestamps (zero timestamp group message bug): " + ex.Message);
                                    }
                                }
                            }

                            if (latestGroupChatMessageByChatRoomId.Count > 0)
                            {
                                foreach (var chatRoomId in latestGroupChatMessageByChatRoomId.Keys)
                                {
                                    var room = ElroniaDB.GetChatRoomById(chatRoomId);

                                    // A room is updated only if it still exists and its
                                    // LatestMessageTime parses and is older than the newest
                                    // repaired message. A room at 100 with a repaired message at
                                    // 120 takes 120 and that message's preview; a room at 150 is
                                    // left as it is.
                                    if (room != null && long.TryParse(room.LatestMessageTime, out long latestMessageTimeStamp))
                                    {
                                        var latestGroupMessageForRoom = latestGroupChatMessageByChatRoomId[chatRoomId];

                                        if (latestMessageTimeStamp < long.Parse(latestGroupMessageForRoom.TimeStamp))
                                        {
                                            room.LatestMessageTime = latestGroupMessageForRoom.TimeStamp;

                                            // The preview text depends on the kind of message: a
                                            // URL placeholder, an image placeholder when
                                            // ChatImageId is above 0, or otherwise the message
                                            // text itself.
                                            if (latestGroupMessageForRoom.HasUrl)
                                            {
                                                room.LatestMessage = AppResources.LastMessageUrlPlaceholder;
                                            }
                                            else if (latestGroupMessageForRoom.ChatImageId > 0)
                                            {
                                                room.LatestMessage = AppResources.LastMessageImagePlaceholder;
                                            }
                                            else
                                            {
                                                room.LatestMessage = latestGroupMessageForRoom.Message;
                                            }

                                            room.LatestGroupChatMessageServerTime = latestGroupMessageForRoom.GroupChatServerTime;
                                            ElroniaDB.AddChatRoom(room);
                                        }
                                    }
                                }
                            }
                        }

                        fixes.DidFixZeroTimestampForGroupChats = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR FIXING ZERO TIMESTAMP FOR GROUP CHATS: " + ex.Message);
                    }
                }

                // For every contact marked IsElroNiaUser, each one-to-one room whose FriendJidBare
                // equals the contact's BareJid gets the contact's DisplayName. The contact's Alias
                // is copied only when it is not blank, so an existing room alias is never cleared.
                // The nested loops compare each such contact with every room.
                if (!fixes.DidAddAliasToChatRoom)
                {
                    try
                    {
                        var elroniaContacts = ElroniaDB.GetContacts();

                        if (elroniaContacts.Count() > 0)
                        {
                            var chatRooms = ElroniaDB.GetChatRooms();

                            if (chatRooms.Count() > 0)
                            {
                                foreach (var elroniaContact in elroniaContacts)
                                {
                                    if (elroniaContact.IsElroNiaUser)
                                    {
                                        foreach (var chatRoom in chatRooms)
                                        {
                                            if (!chatRoom.IsGroupChat && chatRoom.FriendJidBare.Equals(elroniaContact.BareJid))
                                            {
                                                chatRoom.RoomName = elroniaContact.DisplayName;

                                                if(!string.IsNullOrWhiteSpace(elroniaContact.Alias))
                                                {
                                                    chatRoom.AliasName = elroniaContact.Alias;
                                                }

                                                ElroniaDB.AddChatRoom(chatRoom);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        fixes.DidAddAliasToChatRoom = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR ADDING ALIAS TO CHAT ROOMS");
                    }
                }

                if (!fixes.DidSetupNSUserDefaultsForiOSAppGroup)
                {
                    try
                    {
                        fixes.DidSetupNSUserDefaultsForiOSAppGroup = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR SETTING UP NSUSERDEFAULTS FOR IOS APP GROUP: " + ex.ToString());
                    }
                }

                if (!fixes.DidDeleteContactsWithBadMobileNumber)
                {
                    try
                    {
                        // WE USED TO HAVE A BUG WHERE IF A CONTACT DIDN'T APPEAR TO BE A ELRONIA USER,
                        // IT WOULD TRY TO ADD CHARACTERS LIKE " " AND "." TO THE MOBILENUMBER FIELD WHICH SHOULD
                        // ONLY HAVE NUMBERS IN IT)
                        var contacts = ElroniaDB.GetContacts(true);

                        if (contacts != null && contacts.Count() > 0)
                        {
                            foreach (var contact in contacts)
                            {
                                // A contact is deleted if any test fails: the mobile number is
                                // blank or shorter than 7 characters, the bare JID is blank, or
                                // the bare JID does not end with the expected server suffix. A
                                // number "12345" fails on length alone; a 10-digit number whose
                                // JID is on another server fails on the suffix.
                                if (string.IsNullOrWhiteSpace(contact.MobileNumber) || contact.MobileNumber.Length < 7 || string.IsNullOrWhiteSpace(contact.BareJid) || !contact.BareJid.EndsWith("chat-server.example"))
                                {
                                    ElroniaDB.DeleteElroniaContact(contact.id);
                                }
                            }
                        }

                        fixes.DidDeleteContactsWithBadMobileNumber = true;
                        needToSave = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Log("APP - ERROR DELETING CONTACTS WITH BAD MOBILENUMBER: " + ex.ToString());
                    }
                }
                // When a stored user exists, CredentialViewModel.IsUpdateEmailFinshed is reset to
                // false. The flag is marked done in both branches.
                if (!fixes.newUpdateEmail)
                {
                    if (User != null)
                    {
                        CredentialViewModel.IsUpdateEmailFinshed = false;
                         fixes.newUpdateEmail = true;                              
                     needToSave = true;                        
                    }
                    else
                    {
                        fixes.newUpdateEmail = true;                       
                        needToSave = true;                   
                    }              
                }    
                
                // One write covers every fix marked in this run. If the app stops before this
                // line, none of them are saved and they all run again on the next launch.
                if (needToSave)
                {
                    ElroniaDB.AddOneTimeFixes(fixes);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - HandleOneTimeFixes ERROR: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Decides what a back action does at the root. With one page or none on MainPage's
        /// navigation stack, it returns whatever the platform's ITapAgainToExit.TryToExit returns.
        /// With a deeper stack it returns true without popping anything. Any exception, such as one
        /// from a null MainPage, is logged and also gives true.
        /// </summary>
        public static bool GoBack()
        {
            try
            {
                if (Application.Current.MainPage.Navigation.NavigationStack.Count <= 1)
                {
                    return DependencyService.Get<ITapAgainToExit>().TryToExit();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("App - GoBack ERROR: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Queues the work on the main thread and returns at once, before any navigation happens.
        /// The push waits for the pop, so the new page replaces the current top: a stack A, B, C
        /// becomes A, B, page. If the pop throws, the push is skipped and the error is logged.
        /// </summary>
        public static void PopThenPush(Page page)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("App - PopThenPush ERROR: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Same pattern for a modal: the top modal page is popped, then the page is pushed onto
        /// MainPage's ordinary navigation stack, not as a modal.
        /// </summary>
        public static void PopModalThenPush(Page page)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("App - PopModalThenPush ERROR: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Clears the stack back to its root before pushing, so A, B, C becomes A, page. If the
        /// stack already holds only its root, the result is root, page.
        /// </summary>
        public static void PopToRootThenPush(Page page)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("App - PopToRootThenPush ERROR: " + ex.Message);
                }
            });
        }
    }
}
