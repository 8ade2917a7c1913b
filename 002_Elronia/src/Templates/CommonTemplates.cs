/*
 * Builds Xamarin.Forms views in code for table cells, list rows, avatars, banner rows, separators,
 * a QR scanning overlay and toolbar menus. Each builder branches on Device.RuntimePlatform to pick
 * sizes, fonts, paddings and colors for Android, iOS and UWP. Small builders such as
 * GetTableCellTextLabel, GetTableCellStackLayout, GetAndroidTableCellFrame and GetAvatarImage are
 * reused by the larger ones, so a change to one of them shows up in every cell built on it. Most
 * builders read keys from Application.Current.Resources and cast the values, and all bindings are
 * set by path, resolving against whatever BindingContext the caller gives the returned view.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using Elronia.CustomRenderers;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.ValueConverters;
using Elronia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Templates
{
    /// <summary>
    /// Holds no fields: every call returns newly created views, and the only objects shared between
    /// calls are the resource values, the App statics and the manager singletons that the click
    /// handlers call.
    /// </summary>
    public static class CommonTemplates
    {
        /// <summary>
        /// Returns a cell with a text label on the left and a switch on the right. The switch state
        /// comes from bindingPropertyPath on the cell's BindingContext, and switchCallback is
        /// subscribed to Toggled. Because of this, the callback also runs when the BindingContext
        /// arrives and changes IsToggled from its default false to true, not only when the user
        /// taps the switch.
        /// </summary>
        public static ViewCell GetTableSwitchCell(string text, string bindingPropertyPath, EventHandler<ToggledEventArgs> switchCallback)
        {
            // The label already has its platform-specific font size and margin from
            // GetTableCellTextLabel before it is placed in any of the layouts below.
            var lblText = GetTableCellTextLabel(text);

            // EndAndExpand lets the switch take the remaining width of the horizontal stack and
            // sit at its right edge. The transparent background lets the row's background show
            // through behind the switch.
            var aSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            // IsToggled binds two-way by default in Xamarin.Forms, so a user flip is written back
            // to the source property as well as raising Toggled.
            aSwitch.SetBinding(
                Switch.IsToggledProperty,
                bindingPropertyPath);
            // The handler is not removed here, so it stays attached for as long as the switch
            // exists.
            aSwitch.Toggled += switchCallback;

            // Each platform wraps the same label and switch in a different way. Any other platform
            // gets an empty ViewCell, and the label and switch created above are discarded.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    var cellStackAndroid = GetTableCellStackLayout();
                    cellStackAndroid.Children.Add(lblText);
                    cellStackAndroid.Children.Add(aSwitch);

                    // Android keeps the stack's top, right and bottom padding, which
                    // GetTableCellStackLayout sets to 16, and widens only the left side:
                    // (16,16,16,16) becomes (72,16,16,16). The value 72 equals the 16 stack
                    // padding plus the 24 icon and its 32 right margin that GetTableCellImageIcon
                    // gives an Android icon. As a result, this text starts at the same x position
                    // as the text in an Android row that has an icon.
                    var currentPaddingAndroid = cellStackAndroid.Padding;
                    cellStackAndroid.Padding = new Thickness(72, currentPaddingAndroid.Top, currentPaddingAndroid.Right, currentPaddingAndroid.Bottom);

                    // The frame gets no tap handler and zero padding on both axes. The stack's own
                    // padding therefore sets all the spacing around the label and switch.
                    var frameAndroid = GetAndroidTableCellFrame(content: cellStackAndroid, OnSingleTappedCallback: null, verticalPadding: 0);

                    var cellAndroid = new ViewCell()
                    {
                        View = frameAndroid
                    };
                    return cellAndroid;
                case Device.iOS:
                    var cellStackiOS = GetTableCellStackLayout();
                    cellStackiOS.Children.Add(lblText);
                    cellStackiOS.Children.Add(aSwitch);

                    // iOS uses the stack directly, with the CellVerticalPadding resource applied
                    // as padding on all four sides.
                    return new ViewCell()
                    {
                        View = cellStackiOS
                    };
                case Device.UWP:
                    var cellStackUWP = GetTableCellStackLayout();
                    cellStackUWP.Children.Add(lblText);
                    cellStackUWP.Children.Add(aSwitch);

                    // The two-value Thickness constructor applies the first value to left and
                    // right and the second to top and bottom. UWP therefore copies its left
                    // padding onto the right side and shrinks the vertical padding to 2, so a
                    // resource padding of 12 becomes (12,2,12,2).
                    var currentPaddingUWP = cellStackUWP.Padding;
                    cellStackUWP.Padding = new Thickness(currentPaddingUWP.Left, 2);

                    return new ViewCell()
                    {
                        View = cellStackUWP
                    };
                default:
                    return new ViewCell();
            }
        }

        /// <summary>
        /// Builds a cell whose only content is a text label styled by the ViewCellLabelButtonStyle
        /// resource and colored with buttonColor. The tap is handled by the whole cell rather than
        /// the label: singleTapCallback is attached to ViewCell.Tapped, so a tap anywhere in the
        /// row runs it. Indexing the resources with a missing key throws, so the style must be
        /// defined.
        /// </summary>
        public static ViewCell GetTableButtonViewCell(string buttonText, Color buttonColor, EventHandler singleTapCallback)
        {
            var btnViewCell = new ExtendedLabel()
            {
                Style = (Style)Application.Current.Resources["ViewCellLabelButtonStyle"],
                Text = buttonText,
                TextColor = buttonColor
            };

            // Padding is turned off so the styled label controls the row's spacing itself. On
            // Android and iOS the stack still gets the MainWindowBackgroundColor background.
            var cellStack = GetTableCellStackLayout(shouldContainPadding: false);
            cellStack.Children.Add(btnViewCell);

            var viewCell = new ViewCell()
            {
                View = cellStack
            };

            viewCell.Tapped += singleTapCallback;

            return viewCell;
        }

        /// <summary>
        /// Creates the left-aligned, vertically centered text label used by the table cells.
        /// Android uses a fixed size of 16 with zero margin. iOS reads its size from
        /// ListItemTextSize. UWP applies the platform ListItemDetailTextStyle and then a local
        /// FontSize of 15, which overrides the style's size. Any other platform keeps the default
        /// font.
        /// </summary>
        public static Label GetTableCellTextLabel(string text)
        {
            var textLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = text
            };

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    textLabel.FontSize = 16;
                    textLabel.Margin = 0;
                    break;
                case Device.iOS:
                    // The cast unboxes straight to double, so a resource stored as an int or a
                    // string throws InvalidCastException here.
                    textLabel.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    break;
                case Device.UWP:
                    textLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    textLabel.FontSize = 15;
                    break;
            }

            return textLabel;
        }

        /// <summary>
        /// Returns an icon label of size 24 whose text is a single space and which has no font
        /// family set. Its right margin uses CellVerticalPadding to separate it from whatever
        /// follows in the row.
        /// </summary>
        public static ExtendedLabel GetTableCellLabelIcon()
        {
            var padding = (double)Application.Current.Resources["CellVerticalPadding"];

            var iconLabel = new ExtendedLabel()
            {
                FontSize = 24,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, padding, 0),
                Text = " ",
                IgnoreCustomEvents = true
            };

            return iconLabel;
        }

        /// <summary>
        /// Returns a square Image icon whose size and right margin depend on the platform and on
        /// whether it will sit inside a frame. On Android inside a frame it is 20 with no margin,
        /// because GetTableCellImageFrameAndroid already puts a 16 right margin on the frame. A
        /// standalone Android icon is 24 with a 32 right margin. Every other platform ignores
        /// willInsertIntoFrame and uses 16, with CellVerticalPadding on the right.
        /// </summary>
        public static Image GetTableCellImageIcon(bool willInsertIntoFrame = false)
        {
            // The resource is read on every platform even though Android never uses the value, so
            // the key must exist everywhere.
            var padding = (double)Application.Current.Resources["CellVerticalPadding"];
            int size;
            Thickness marginSize;

            // Only Android looks at the frame flag; the else branch covers iOS, UWP and any other
            // platform alike.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (willInsertIntoFrame)
                {
                    size = 20;
                    marginSize = new Thickness(0);
                }
                else
                {
                    size = 24;
                    marginSize = new Thickness(0, 0, 32, 0);
                }
            }
            else
            {
                size = 16;
                marginSize = new Thickness(0, 0, padding, 0);
            }

            // Width and height are requested equal, so the icon is laid out as a square of side
            // size.
            var iconImg = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = size,
                HeightRequest = size,
                Margin = marginSize
            };

            return iconImg;
        }

        /// <summary>
        /// Returns a glyph icon that draws iconText in an icon font. A null or empty fontFamily is
        /// replaced by the platform default, while a non-empty one is kept on every platform. Sizes
        /// start at 24 with CellVerticalPadding as the right margin. Android follows
        /// GetTableCellImageIcon: 20 with no margin inside a frame, a 32 margin otherwise. iOS
        /// keeps the starting values and UWP drops to 16. Unknown platforms keep 24, the starting
        /// margin and whatever fontFamily was passed, which may be null.
        /// </summary>
        public static ExtendedLabel GetTableCellTextIcon(string iconText, bool willInsertIntoFrame = false, string fontFamily = null)
        {
            var padding = (double)Application.Current.Resources["CellVerticalPadding"];

            int size = 24;
            Thickness marginSize = new Thickness(0, 0, padding, 0);

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // The default font is filled in only when the caller passes null or an empty
                    // string, so an explicit family always wins.
                    if (string.IsNullOrEmpty(fontFamily))
                        fontFamily = "materialicons-regular.ttf";

                    if (willInsertIntoFrame)
                    {
                        size = 20;
                        marginSize = new Thickness(0);
                    }
                    else
                    {
                        marginSize = new Thickness(0, 0, 32, 0);
                    }
                    break;
                case Device.iOS:
                    if (string.IsNullOrEmpty(fontFamily))
                        fontFamily = "Ionicons";
                    break;
                case Device.UWP:
                    if (string.IsNullOrEmpty(fontFamily))
                        fontFamily = "Segoe MDL2 Assets";

                    size = 16;
                    break;
            }

            var iconLabel = new ExtendedLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = size,
                Margin = marginSize,
                Text = iconText,
                FontFamily = fontFamily //Set font family for ICON glyphs
            };

            return iconLabel;
        }

        /// <summary>
        /// Wraps an icon in a frame that is AvatarSize wide and high, with no padding, the given
        /// background color and a 16 right margin. The corner radius is set from the same size
        /// value. Any exception, such as a missing AvatarSize key or one not stored as a double, is
        /// caught and null is returned. Callers therefore receive null instead of an exception.
        /// </summary>
        public static ExtendedFrame GetTableCellImageFrameAndroid(Image icon, Color backgroundColor)
        {
            try
            {
                var size = (double)Application.Current.Resources["AvatarSize"];

                // Height, width and corner radius all come from the same AvatarSize value; the
                // radius is cast from double to float.
                var borderFrame = new ExtendedFrame()
                {
                    HeightRequest = size,
                    WidthRequest = size,
                    Content = icon,
                    Padding = 0,
                    CornerRadius = (float)size,
                    BackgroundColor = backgroundColor,
                    Margin = new Thickness(0, 0, 16, 0)
                };

                return borderFrame;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the horizontal, zero-spacing row container that most cells here are built on.
        /// Padding is uniform on all sides: 16 on Android regardless of the resource,
        /// CellVerticalPadding on iOS and UWP, and 0 on all three when shouldContainPadding is
        /// false. Android and iOS paint MainWindowBackgroundColor behind the row, while UWP leaves
        /// the background unset. Any other platform gets neither padding nor background.
        /// </summary>
        public static StackLayout GetTableCellStackLayout(bool shouldContainPadding = true)
        {
            var cellStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Spacing = 0
            };

            // The resource is read before the switch on every platform, so the key must exist even
            // on Android, where the value is replaced by 16.
            var padding = (double)Application.Current.Resources["CellVerticalPadding"];

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    padding = 16;
                    // Assigning a double converts implicitly to a Thickness with that value on all
                    // four sides.
                    cellStack.Padding = shouldContainPadding ? padding : 0;
                    cellStack.BackgroundColor = (Color)Application.Current.Resources["MainWindowBackgroundColor"];
                    break;
                case Device.iOS:
                    cellStack.Padding = shouldContainPadding ? padding : 0;
                    cellStack.BackgroundColor = (Color)Application.Current.Resources["MainWindowBackgroundColor"];
                    break;
                case Device.UWP:
                    cellStack.Padding = shouldContainPadding ? padding : 0;
                    break;
            }

            return cellStack;
        }

        /// <summary>
        /// Wraps content in an ExtendedFrame with ShowRippleOnTap on and zero margin. Its padding
        /// is horizontalPadding on the left and right and verticalPadding on the top and bottom, 0
        /// and 8 by default. The SingleTap handler is subscribed only when one is given, and it
        /// receives a Point as its event data. Nothing here checks the platform.
        /// </summary>
        public static ExtendedFrame GetAndroidTableCellFrame(View content, EventHandler<Point> OnSingleTappedCallback, double horizontalPadding = 0, double verticalPadding = 8)
        {
            var contentFrame = new ExtendedFrame()
            {
                Content = content,
                Padding = new Thickness(horizontalPadding, verticalPadding),
                Margin = 0,
                ShowRippleOnTap = true
            };

            if (OnSingleTappedCallback != null)
                contentFrame.SingleTap += OnSingleTappedCallback;

            return contentFrame;
        }

        /// <summary>
        /// Builds a profile header row with a large avatar on the left and a column on the right.
        /// The column holds the display name, optionally the phone number, and the bio. The avatar
        /// source and all three texts come from binding paths resolved against the caller's
        /// BindingContext, so a path that does not resolve leaves that part empty instead of
        /// throwing. Long-pressing the phone number copies it to the clipboard.
        /// </summary>
        public static StackLayout GetProfileVCardTemplate(string avatarBindingName, string displayNameBindingName, string phoneNumberBindingName, string bioBindingName, bool showPhone = true)
        {
            // Both values are unboxed from resources and must be doubles. LargeAvatarSize becomes
            // the requested width and height of the avatar.
            double largeImgSize = (double)Application.Current.Resources["LargeAvatarSize"];
            double titleFontSize = (double)Application.Current.Resources["ListItemTextSize"];

            var headerLayout = GetTableCellStackLayout();
            // GetAvatarImage binds its source to avatarBindingName only when that path is not
            // blank. On UWP the avatar has no circle crop and no placeholder, unlike on Android
            // and iOS.
            var scaledLargeImage = GetAvatarImage(size: largeImgSize,
                                                    hOptions: LayoutOptions.Start,
                                                    vOptions: LayoutOptions.Center,
                                                    margin: new Thickness(0, 0, 16, 0),
                                                    source: avatarBindingName);

            //Stack to display Name and Bio
            var vCardRightContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 8
            };

            // Text is first set from App.User.DisplayName, which requires App.User to be non-null
            // when this runs, and is then also bound to displayNameBindingName.
            var myProfileNameLabel = new Label()
            {
                Text = App.User.DisplayName,
                FontSize = titleFontSize,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            myProfileNameLabel.SetBinding(Label.TextProperty, displayNameBindingName);

            // An ExtendedLabel is used for the number because the copy behavior below subscribes
            // to its LongPress event.
            var myProfileNumberLabel = new ExtendedLabel()
            {
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            myProfileNumberLabel.SetBinding(Label.TextProperty, phoneNumberBindingName);
            // The copy reads the label's Text at press time, so it copies whatever value the
            // binding currently shows. The work runs on the main thread and calls the IClipboard
            // service, which must have a platform implementation registered with
            // DependencyService. Otherwise Get returns null and the call throws. A toast then
            // shows AppResources.CopySuccess, with 2 as its second argument.
            myProfileNumberLabel.LongPress += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IClipboard>().CopyTextToClipboard(myProfileNumberLabel.Text);
                    DeviceControlManager.Instance.ShowToast(AppResources.CopySuccess, 2);
                });
            };

            var myProfileBioLabel = new Label()
            {
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // BioTextConverter sits between source and label, so the shown bio can differ from the
            // raw bound value.
            myProfileBioLabel.SetBinding(Label.TextProperty, bioBindingName,
                                            converter: new BioTextConverter());

            // Android and iOS tint the number and bio with LightTextColor. UWP instead removes the
            // column spacing and applies the platform list styles to all three labels, leaving
            // their colors to those styles.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    myProfileNumberLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    myProfileBioLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    break;
                case Device.iOS:
                    myProfileNumberLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    myProfileBioLabel.TextColor = (Color)Application.Current.Resources["LightTextColor"];
                    break;
                case Device.UWP:
                    vCardRightContainer.Spacing = 0;
                    myProfileNameLabel.Style = Device.Styles.ListItemTextStyle;
                    myProfileNumberLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    myProfileBioLabel.Style = Device.Styles.ListItemDetailTextStyle;
                    break;
            }

            vCardRightContainer.Children.Add(myProfileNameLabel);

            // When showPhone is false, the phone label is still created and bound but never added,
            // so the column shows the name and then the bio.
            if (showPhone)
                vCardRightContainer.Children.Add(myProfileNumberLabel);

            vCardRightContainer.Children.Add(myProfileBioLabel);

            //Add the Avatar and Name+Bio stacks to the main layout stack
            headerLayout.Children.Add(scaledLargeImage);
            // In the horizontal stack the avatar goes first, on the left, and the text column
            // second, taking the remaining width through FillAndExpand.
            headerLayout.Children.Add(vCardRightContainer);

            return headerLayout;
        }

        /// <summary>
        /// Returns a busy indicator whose running and visible states can be bound to the path
        /// IsBusy. nameof(App.IsBusy) only produces the text "IsBusy", so the binding resolves
        /// against whatever object is the BindingContext, which need not be App. Android and iOS
        /// use the stock ActivityIndicator in AccentColor, UWP uses CustomActivityIndicator, and
        /// any other platform gets null.
        /// </summary>
        public static View GetActivityIndicator(bool shouldBindToIsRunningProperty = true, bool shouldBindToIsVisibleProperty = false)
        {
            View aiView = null;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:
                    // The indicator starts stopped but visible, so without bindings it takes up
                    // layout space and does not animate until IsRunning is set.
                    var activityIndicator = new ActivityIndicator()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = (Color)Application.Current.Resources["AccentColor"],
                        Margin = 0,
                        IsRunning = false,
                        IsVisible = true
                    };

                    aiView = activityIndicator;

                    // When both bindings are requested they share the IsBusy path, so the
                    // indicator is hidden whenever it is not running.
                    if (shouldBindToIsRunningProperty)
                        aiView.SetBinding(ActivityIndicator.IsRunningProperty, nameof(App.IsBusy));

                    if (shouldBindToIsVisibleProperty)
                        aiView.SetBinding(ActivityIndicator.IsVisibleProperty, nameof(App.IsBusy));

                    break;
                case Device.UWP:
                    var customViewAI = new CustomActivityIndicator()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0,
                        IsVisible = true
                    };

                    aiView = customViewAI;

                    // On UWP the running state binds to CustomActivityIndicator's own
                    // IsRunningProperty, and no accent color is applied.
                    if (shouldBindToIsRunningProperty)
                        customViewAI.SetBinding(CustomActivityIndicator.IsRunningProperty, nameof(App.IsBusy));

                    // ActivityIndicator.IsVisibleProperty is the inherited
                    // VisualElement.IsVisibleProperty, so it applies to CustomActivityIndicator as
                    // well.
                    if (shouldBindToIsVisibleProperty)
                        customViewAI.SetBinding(ActivityIndicator.IsVisibleProperty, nameof(App.IsBusy));

                    break;
            }

            return aiView;
        }

        /// <summary>
        /// Creates an FFImageLoading CachedImage avatar that is size wide and high. The image comes
        /// from the binding path source when that is not blank, otherwise from imageSource when it
        /// is not null; if neither is given, no source is set. A non-blank source wins even when
        /// imageSource is also given. Any platform other than Android, iOS and UWP gets null.
        /// </summary>
        public static View GetAvatarImage(double size, LayoutOptions hOptions, LayoutOptions vOptions, Thickness margin, string source = null, ImageSource imageSource = null)
        {
            View returnView = null;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // Android and iOS decode the image down to the view size in device-independent
                    // units and crop it round with the FFCircleTransformation resource. They show
                    // AvatarManager's default avatar while loading and on error, and
                    // TransformPlaceholders crops that placeholder round as well. The same
                    // transformation object from resources is placed in every avatar's list.
                    var fFImageAndroid = new CachedImage()
                    {
                        WidthRequest = size,
                        HeightRequest = size,
                        DownsampleWidth = size,
                        DownsampleHeight = size,
                        DownsampleToViewSize = true,
                        DownsampleUseDipUnits = true,
                        HorizontalOptions = hOptions,
                        VerticalOptions = vOptions,
                        LoadingPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource,
                        ErrorPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource,
                        TransformPlaceholders = true,
                        Margin = margin,
                        Aspect = Aspect.AspectFill,
                        Transformations = new List<FFImageLoading.Work.ITransformation>
                            {
                                (CircleTransformation)Application.Current.Resources["FFCircleTransformation"]
                            },
                    };

                    returnView = fFImageAndroid;

                    // Checking the binding path first means a caller that passes both arguments
                    // always gets the bound source.
                    if (!string.IsNullOrWhiteSpace(source))
                        returnView.SetBinding(CachedImage.SourceProperty, source);
                    else if (imageSource != null)
                        fFImageAndroid.Source = imageSource;

                    break;
                case Device.iOS:
                    // This branch is identical to the Android one, so a change to either must be
                    // repeated in the other to keep them the same.
                    var fFImageiOS = new CachedImage()
                    {
                        WidthRequest = size,
                        HeightRequest = size,
                        DownsampleWidth = size,
                        DownsampleHeight = size,
                        DownsampleToViewSize = true,
                        DownsampleUseDipUnits = true,
                        HorizontalOptions = hOptions,
                        VerticalOptions = vOptions,
                        LoadingPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource,
                        ErrorPlaceholder = AvatarManager.Instance.DefaultAvatarImageSource,
                        TransformPlaceholders = true,
                        Margin = margin,
                        Aspect = Aspect.AspectFill,
                        Transformations = new List<FFImageLoading.Work.ITransformation>
                            {
                                (CircleTransformation)Application.Current.Resources["FFCircleTransformation"]
                            },
                    };

                    returnView = fFImageiOS;

                    if (!string.IsNullOrWhiteSpace(source))
                        returnView.SetBinding(CachedImage.SourceProperty, source);
                    else if (imageSource != null)
                        fFImageiOS.Source = imageSource;

                    break;
                case Device.UWP:
                    // UWP skips downsampling, placeholders and the circle transformation, so its
                    // avatars are shown as square images filled with AspectFill.
                    var fFImageUWP = new CachedImage()
                    {
                        WidthRequest = size,
                        HeightRequest = size,
                        DownsampleToViewSize = false,
                        DownsampleUseDipUnits = false,
                        HorizontalOptions = hOptions,
                        VerticalOptions = vOptions,
                        Margin = margin,
                        Aspect = Aspect.AspectFill,
                    };

                    returnView = fFImageUWP;

                    if (!string.IsNullOrWhiteSpace(source))
                        returnView.SetBinding(CachedImage.SourceProperty, source);
                    else if (imageSource != null)
                        fFImageUWP.Source = imageSource;

                    break;
            }

            return returnView;
        }

        /// <summary>
        /// Returns the title for a UWP tab page as a bold subtitle label. Only when pageTitle
        /// equals the localized chat history title is the label wrapped in a stack with an activity
        /// indicator above it. That indicator runs while App.XmppHelper reports Connecting and
        /// stops when it reports Connected. Each call adds its own pair of handlers to those two
        /// events.
        /// </summary>
        public static View GetTabPageBorder_UWP(string pageTitle)
        {
            var lblPageTitle = new Label()
            {
                Text = pageTitle,
                Style = Device.Styles.SubtitleStyle,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(16, 4, 16, 0)
            };

            // The comparison is against the localized string, so it matches only when the caller
            // passes exactly AppResources.ChatHistoryPageTitle in the current culture.
            if (pageTitle == AppResources.ChatHistoryPageTitle)
            {
                StackLayout stackLayout = new StackLayout();
                stackLayout.Margin = 0;
                stackLayout.Padding = 0;

                var activityIndicator = new ActivityIndicator
                {
                    Color = (Color)Application.Current.Resources["AccentColor"],
                    Margin = 0
                };

                // The handlers go through ShowConnectingIndicator_UWP, which moves the update onto
                // the main thread, so the events may be raised from any thread.
                App.XmppHelper.Connecting += (s, e) => ShowConnectingIndicator_UWP(activityIndicator, true);
                App.XmppHelper.Connected += (s, e) => ShowConnectingIndicator_UWP(activityIndicator, false);

                // The indicator is added before the label, so in the vertical stack it sits above
                // the title.
                stackLayout.Children.Add(activityIndicator);
                stackLayout.Children.Add(lblPageTitle);

                return stackLayout;
            }

            return lblPageTitle;
        }

        /// <summary>
        /// Sets IsVisible, IsEnabled and IsRunning to the same value on the main thread, so a
        /// hidden indicator is also stopped. Any exception thrown while setting them is caught and
        /// dropped.
        /// </summary>
        private static void ShowConnectingIndicator_UWP(ActivityIndicator indicator, bool isActive)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    indicator.IsVisible = isActive;
                    indicator.IsEnabled = isActive;
                    indicator.IsRunning = isActive;
                }
                catch (Exception ex)
                {

                }
            });
        }

        /// <summary>
        /// Builds a banner row warning that the email is not verified, made of an icon, a bold
        /// label and a flat button. Every part, including the row itself, gets its own Binding
        /// built from visibilityBinding's Path, Mode, Converter and ConverterParameter rather than
        /// sharing the passed object. Other settings on it, such as Source or StringFormat, are not
        /// carried over. If building throws, the message is logged and an empty StackLayout is
        /// returned instead.
        /// </summary>
        public static StackLayout GetSpreadEmailVerificationButton(Binding visibilityBinding)
        {
            try
            {
                View iconView = null;

                // Android and UWP draw the icon as a font glyph in CancelColor, while iOS uses
                // images/alert.png at 20 by 20. Every variant has an 8 right margin before the
                // label.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "materialicons-regular.ttf",
                            Text = "\uE001", //cancel
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                    case Device.iOS:
                        iconView = new Image
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            Source = "images/alert.png",
                            Margin = new Thickness(0, 0, 8, 0),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        };
                        (iconView as Image).SetBinding(Image.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                    case Device.UWP:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "Segoe MDL2 Assets",
                            Text = "\uE783", //warning
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                }

                var lblUnverified = new Label
                {
                    Text = AppResources.EmailNotVerified,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0
                };

                // The label gets a separate copy of the template binding, like the icon, button
                // and row.
                lblUnverified.SetBinding(Label.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                // Only iOS shrinks the label to the detail text size; other platforms keep the
                // default size.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    lblUnverified.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                }

                // The button uses FlatButtonStyle from resources, and EndAndExpand places it at
                // the right end of the row after the label.
                var tapToVerifyButton = new ExtendedButton()
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = AppResources.TapToVerifySpreadEmailButton,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                // iOS adds 4 above and below the button.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    tapToVerifyButton.Margin = new Thickness(0, 4);
                }

                tapToVerifyButton.SetBinding(Button.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                // The click work runs on the main thread inside an async lambda. Exceptions from
                // it are therefore not caught by this method's try block, which only covers
                // building the views. The button is disabled while the awaited work runs and
                // enabled again after it.
                tapToVerifyButton.Clicked += (s, e) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        tapToVerifyButton.IsEnabled = false;

                        // With an active stream, a verification email is sent to App.User.Email
                        // only when EmailManager allows it, but the verification page is pushed
                        // either way. Without an active stream, only an error alert is shown.
                        if (App.XmppHelper.IsStreamActive())
                        {
                            if (EmailManager.Instance.CanSendVerificationEmail)
                                EmailManager.Instance.SendVerificationEmail(App.User.Email);

                            // PushAsync on Application.Current.MainPage.Navigation needs MainPage
                            // to be a NavigationPage for the page to be pushed.
                            await Application.Current.MainPage.Navigation.PushAsync(new SpreadEmailVerificationPage(App.User.Email));
                        }
                        else //No server connection
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInternetConnection, "OK");
                        }
                        tapToVerifyButton.IsEnabled = true;
                    });
                };

                // The row uses no spacing; the icon's 8 right margin is the only gap between the
                // icon and the label.
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Spacing = 0,
                };

                // Thickness(8, 4) means 8 on the left and right and 4 on the top and bottom; UWP
                // uses 12 and 8.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.iOS:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.UWP:
                        stackLayout.Padding = new Thickness(12, 8);
                        break;
                }

                // Binding the row itself hides its padding along with its children when the
                // condition is false.
                stackLayout.SetBinding(StackLayout.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                // Children are added left to right: icon, label, button.
                stackLayout.Children.Add(iconView);
                stackLayout.Children.Add(lblUnverified);
                stackLayout.Children.Add(tapToVerifyButton);

                return stackLayout;
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, without the stack trace.
                LogManager.Instance.Log($"CommonTemplates - GetSpreadEmailVerificationButton ERROR: {ex.Message}");
            }

            // Reached only after the catch, so callers get an empty layout rather than null when
            // building fails.
            return new StackLayout();
        }

        /// <summary>
        /// Builds a banner row saying the network is unconnected, with an icon and a bold label but
        /// no button. Its parts take visibility from three sources: the icon from the
        /// IsXmppDisconnected path on the BindingContext, the label from a copy of
        /// visibilityBinding, and the row from ChatManagerReference.ConnectionStatus through
        /// IsXmppConnectedConverter. Nothing appears unless the row binding makes the row visible,
        /// whatever the other two say.
        /// </summary>
        public static StackLayout GetNetworkUnconnectedButton(Binding visibilityBinding)
        {
            try
            {
                View iconView = null;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "materialicons-regular.ttf",
                            Text = "\uE001", //cancel
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty, nameof(App.IsXmppDisconnected));
                        break;
                    case Device.iOS:
                        iconView = new Image
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            Source = "images/alert.png",
                            Margin = new Thickness(0, 0, 8, 0),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        };
                        (iconView as Image).SetBinding(Image.IsVisibleProperty, nameof(App.IsXmppDisconnected));
                        break;
                    case Device.UWP:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "Segoe MDL2 Assets",
                            Text = "\uE783", //warning
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty, nameof(App.IsXmppDisconnected));
                        break;
                }

                var networkUnconnectedLabel = new Label
                {
                    Text = AppResources.NetworkUnconnected,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0
                };

                // The label's copy carries over the template's Path, Mode, Converter and
                // ConverterParameter.
                networkUnconnectedLabel.SetBinding(Label.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                // As in the other banners, only iOS uses the detail text size for the label.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    networkUnconnectedLabel.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                }

                // The row uses no spacing and the same per-platform padding as the other banner
                // rows.
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Spacing = 0,
                };

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.iOS:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.UWP:
                        stackLayout.Padding = new Thickness(12, 8);
                        break;
                }

                // The path walks two properties, so the BindingContext must expose
                // ChatManagerReference, and that object must expose ConnectionStatus. The
                // converter's result sets the row's visibility, and this binding does not use
                // visibilityBinding.
                stackLayout.SetBinding(StackLayout.IsVisibleProperty,
                    new Binding("ChatManagerReference.ConnectionStatus", converter: new IsXmppConnectedConverter()));

                // Only two children are added here, the icon and the label.
                stackLayout.Children.Add(iconView);
                stackLayout.Children.Add(networkUnconnectedLabel);

                return stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"CommonTemplates - GetSetSpreadEmailButton ERROR: {ex.Message}");
            }

            // As in the other banners, a failure while building falls through to this empty
            // StackLayout.
            return new StackLayout();
        }

        /// <summary>
        /// Builds the same banner shape as GetSpreadEmailVerificationButton, but for an email that
        /// has not been set. The label shows AppResources.EmailNotSet and the button, labelled
        /// SetEmail, opens MyProfilePage. The binding copies, icons, paddings and the empty-layout
        /// fallback on error match that method.
        /// </summary>
        public static StackLayout GetSetSpreadEmailButton(Binding visibilityBinding)
        {
            try
            {
                View iconView = null;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "materialicons-regular.ttf",
                            Text = "\uE001", //cancel
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                    case Device.iOS:
                        iconView = new Image
                        {
                            WidthRequest = 20,
                            HeightRequest = 20,
                            Source = "images/alert.png",
                            Margin = new Thickness(0, 0, 8, 0),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        };
                        (iconView as Image).SetBinding(Image.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                    case Device.UWP:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            TextColor = (Color)Application.Current.Resources["CancelColor"],
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "Segoe MDL2 Assets",
                            Text = "\uE783", //warning
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter,
                            visibilityBinding.ConverterParameter));
                        break;
                }

                var lblUnverified = new Label
                {
                    Text = AppResources.EmailNotSet,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0
                };

                lblUnverified.SetBinding(Label.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                if (Device.RuntimePlatform == Device.iOS)
                {
                    lblUnverified.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                }

                // The button text is AppResources.SetEmail, and the button uses FlatButtonStyle
                // like the verification banner.
                var tapToVerifyButton = new ExtendedButton()
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = AppResources.SetEmail,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    tapToVerifyButton.Margin = new Thickness(0, 4);
                }

                tapToVerifyButton.SetBinding(Button.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                // The button stays disabled until PushAsync completes and is then enabled again.
                // Unlike the verification banner, no connection check is made before navigating.
                tapToVerifyButton.Clicked += (s, e) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        tapToVerifyButton.IsEnabled = false;

                        await Application.Current.MainPage.Navigation.PushAsync(new MyProfilePage(false, false));

                        tapToVerifyButton.IsEnabled = true;
                    });
                };

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Spacing = 0,
                };

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.iOS:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.UWP:
                        stackLayout.Padding = new Thickness(12, 8);
                        break;
                }

                // The row's own copy of the binding hides it together with its padding.
                stackLayout.SetBinding(StackLayout.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter,
                        visibilityBinding.ConverterParameter));

                stackLayout.Children.Add(iconView);
                stackLayout.Children.Add(lblUnverified);
                stackLayout.Children.Add(tapToVerifyButton);

                return stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"CommonTemplates - GetSetSpreadEmailButton ERROR: {ex.Message}");
            }

            // The empty StackLayout is returned only after a logged failure.
            return new StackLayout();
        }

        /// <summary>
        /// Builds a banner row saying notifications are off, with an icon, a label and a Turn On
        /// button that opens the app's system settings page. Its bindings copy only Path, Mode and
        /// Converter from visibilityBinding, so the template's ConverterParameter is not passed on
        /// and the converter receives null as its parameter. The label and button texts are fixed
        /// English strings rather than AppResources entries.
        /// </summary>
        public static StackLayout GetEnableNotificationsLayout(Binding visibilityBinding)
        {
            try
            {
                View iconView = null;

                // Unlike the other banners, the icon keeps the default text color, and iOS uses an
                // Ionicons glyph label instead of the alert image.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "materialicons-regular.ttf",
                            Text = "\uE8A5", //notifications_off
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter));
                        break;
                    case Device.iOS:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "Ionicons",
                            Text = "\uF44C", // ios-notifications-off-outline
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter));
                        break;
                    case Device.UWP:
                        iconView = new ExtendedLabel()
                        {
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontFamily = "Segoe MDL2 Assets",
                            Text = "\uE946", //ringer_off
                            Margin = new Thickness(0, 0, 8, 0),
                            Padding = 0
                        };
                        (iconView as ExtendedLabel).SetBinding(ExtendedLabel.IsVisibleProperty,
                        new Binding(visibilityBinding.Path,
                            visibilityBinding.Mode,
                            visibilityBinding.Converter));
                        break;
                }

                var lblUnverified = new Label
                {
                    Text = "Notifications are turned off",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 0
                };

                // The label's binding is a three-argument copy, so it also drops the converter
                // parameter.
                lblUnverified.SetBinding(Label.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter));

                if (Device.RuntimePlatform == Device.iOS)
                {
                    lblUnverified.FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"];
                }

                // The button uses FlatButtonStyle and sits at the right end of the row, like the
                // other banner buttons.
                var tapToVerifyButton = new ExtendedButton()
                {
                    Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                    Text = "Turn On",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    tapToVerifyButton.Margin = new Thickness(0, 4);
                }

                tapToVerifyButton.SetBinding(Button.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter));

                // OpenAppSettings from Plugin.Permissions is called synchronously on the main
                // thread and returns without being awaited, so the button is enabled again as soon
                // as the call returns.
                tapToVerifyButton.Clicked += (s, e) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        tapToVerifyButton.IsEnabled = false;

                        CrossPermissions.Current.OpenAppSettings();

                        tapToVerifyButton.IsEnabled = true;
                    });
                };

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = 0,
                    Spacing = 0,
                };

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.iOS:
                        stackLayout.Padding = new Thickness(8, 4);
                        break;
                    case Device.UWP:
                        stackLayout.Padding = new Thickness(12, 8);
                        break;
                }

                // The row's visibility also uses the three-argument copy of the template binding.
                stackLayout.SetBinding(StackLayout.IsVisibleProperty,
                    new Binding(visibilityBinding.Path,
                        visibilityBinding.Mode,
                        visibilityBinding.Converter));

                stackLayout.Children.Add(iconView);
                stackLayout.Children.Add(lblUnverified);
                stackLayout.Children.Add(tapToVerifyButton);

                return stackLayout;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"CommonTemplates - GetEnableNotificationsLayout ERROR: {ex.Message}");
            }

            // An empty StackLayout is returned after a logged failure, as in the other banners.
            return new StackLayout();
        }

        /// <summary>
        /// Returns a horizontal stack holding a bold page title of size 44, with a margin of 16
        /// above and below and no padding. It uses no resources and is built the same way on every
        /// platform.
        /// </summary>
        public static StackLayout GetCustomPageTitleContainer(string pageTitle)
        {
            var titleStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 16),
                Padding = 0
            };

            var lblPageTitle = new Label()
            {
                Text = pageTitle,
                FontSize = 44,
                FontAttributes = FontAttributes.Bold
            };

            titleStackLayout.Children.Add(lblPageTitle);

            return titleStackLayout;
        }

        /// <summary>
        /// Builds a list row with a small avatar and a single-line, tail-truncated title, using
        /// imageSource directly rather than a binding path. Horizontal padding is 16 on Android and
        /// 8 elsewhere, and vertical padding is half of CellVerticalPadding, so a resource of 12
        /// gives (16,6) on Android. The avatar's right margin is likewise 16 on Android and 8
        /// elsewhere.
        /// </summary>
        public static StackLayout GetSimilarContactListViewCellContainer(string title, ImageSource imageSource)
        {
            // Both values are unboxed from resources and must be stored as doubles.
            double size = (double)Application.Current.Resources["SmallAvatarSize"];
            double padding = (double)Application.Current.Resources["CellVerticalPadding"];

            Thickness imageThickness;
            if (Device.RuntimePlatform == Device.Android)
                imageThickness = new Thickness(0, 0, 16, 0);
            else
                imageThickness = new Thickness(0, 0, 8, 0);

            // Color.Default leaves the title in the platform's default text color.
            Color textColor = Color.Default;

            var container = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(16, padding / 2) : new Thickness(8, padding / 2),
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };

            var txtContactTitle = new ExtendedLabel
            {
                Text = title,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IgnoreCustomEvents = true,
                TextColor = textColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // iOS makes the title bold. UWP fixes the row height at SmallAvatarSize plus
            // CellVerticalPadding and applies the platform list style instead of setting a font
            // size.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    txtContactTitle.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    break;
                case Device.iOS:
                    txtContactTitle.FontSize = (double)Application.Current.Resources["ListItemTextSize"];
                    txtContactTitle.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.UWP:
                    container.HeightRequest = size + padding;
                    txtContactTitle.Style = Device.Styles.ListItemTextStyle;
                    break;
            }

            // The avatar is added before the title, so it sits on the left. On UWP it gets no
            // circle crop or placeholder, as GetAvatarImage does not add them there.
            container.Children.Add(GetAvatarImage(size: size,
                                                        hOptions: LayoutOptions.Start,
                                                        vOptions: LayoutOptions.CenterAndExpand,
                                                        margin: imageThickness,
                                                        imageSource: imageSource));
            container.Children.Add(txtContactTitle);

            // On the UWP desktop idiom, the padding from the initializer is widened by 8 on the
            // left and 16 on the right. With a resource of 12, (8,6,8,6) becomes (16,6,24,6).
            if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
            {
                var padding_UWP = container.Padding;
                container.Padding = new Thickness(padding_UWP.Left + 8, padding_UWP.Top, padding_UWP.Right + 16, padding_UWP.Bottom);
            }

            return container;
        }

        /// <summary>
        /// Returns a thin horizontal line in SeparatorColor that is 0.75 high on Android, 0.5 on
        /// iOS and 1 on every other platform. Only iOS reads hasMargin: when it is true the line is
        /// indented 16 from the left. Android and the other platforms always have zero margin.
        /// </summary>
        public static ContentView GetListViewSeparator(bool hasMargin = true)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:

                    return new ContentView
                    {
                        HeightRequest = 0.75,
                        BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"],
                        Margin = 0,
                        Padding = 0
                    };
                case Device.iOS:

                    var contentView = new ContentView();

                    contentView.HeightRequest = 0.5;
                    contentView.BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"];
                    // When hasMargin is false, the integer 0 converts implicitly to a zero
                    // Thickness.
                    contentView.Margin = hasMargin ? new Thickness(16, 0, 0, 0) : 0;
                    contentView.Padding = 0;

                    return contentView;
                default:

                    return new ContentView
                    {
                        HeightRequest = 1,
                        BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"],
                        Margin = 0,
                        Padding = 0
                    };
            }
        }

        /// <summary>
        /// Builds a centered message asking for permission to read contacts, with a flat button
        /// below it that opens the app's system settings page through Plugin.Permissions.
        /// </summary>
        public static StackLayout GetAllowReadContactsMessage()
        {
            var lblMessage = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                Text = AppResources.AllowElroNiaToReadContacts
            };

            // The button uses FlatButtonStyle and CenterAndExpand, so it sits centered under the
            // message.
            var btnOpenSettings = new ExtendedButton
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["FlatButtonStyle"],
                Text = AppResources.OpenSettings
            };
            btnOpenSettings.Clicked += (s, e) =>
            {
                CrossPermissions.Current.OpenAppSettings();
            };

            // The vertical stack is centered horizontally, with 8 padding and 4 spacing between
            // the message and the button.
            var vLayout = new StackLayout();
            vLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            vLayout.Padding = 8;
            vLayout.Spacing = 4;
            vLayout.Children.Add(lblMessage);
            vLayout.Children.Add(btnOpenSettings);

            return vLayout;
        }

        /// <summary>
        /// Returns a small centered frame showing message in size 12 white text on translucent
        /// black, with HasShadow off. Android replaces the background with fully transparent white
        /// and the text color with LatestMessageTimeColor. iOS rounds the corners by 2 and removes
        /// the outline, while UWP keeps square corners.
        /// </summary>
        public static ExtendedFrame CreateChatMessageInfoItem(string message)
        {
            // Color.FromHex with eight digits reads them as alpha first, then red, green and blue,
            // so #26000000 is black at a low alpha.
            var chatInfo = new ExtendedFrame()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = new Thickness(7, 3),
                BackgroundColor = Color.FromHex("#26000000"),
                HasShadow = false,
                ShadowColor = Device.RuntimePlatform == Device.Android ? Color.Default : Color.Black,
                IgnoreCustomEvents = true
            };

            var chatInfoTitle = new ExtendedLabel { HorizontalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = 12, IgnoreCustomEvents = true, Text = message };

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    chatInfo.BackgroundColor = Color.FromHex("#00FFFFFF");

                    chatInfoTitle.TextColor = (Color)Application.Current.Resources["LatestMessageTimeColor"];
                    break;
                case Device.iOS:
                    chatInfo.CornerRadius = 2;
                    chatInfo.OutlineThickness = 0;
                    break;
                case Device.UWP:
                    chatInfo.CornerRadius = 0;
                    break;
            }

            // The label is placed as the frame's content only after the platform switch, so the
            // Android text color change is already applied.
            chatInfo.Content = chatInfoTitle;

            return chatInfo;
        }

        /// <summary>
        /// Builds a camera overlay for QR scanning as a vertical stack. It holds a dark top band, a
        /// middle row with dark panels on both sides of a square overlay image, and a dark bottom
        /// band with the Scan the code hint. The square's side is two thirds of App.ScreenWidth, so
        /// a width of 360 gives about 240. The top and bottom bands each request a quarter of
        /// App.ScreenHeight.
        /// </summary>
        public static StackLayout GetQRCodeCameraOverlay()
        {
            // The screen values are read once at build time, so the overlay keeps these sizes if
            // the screen dimensions change later.
            var size = App.ScreenWidth * 0.667;
            FileImageSource iconSource;

            if (Device.RuntimePlatform == Device.Android)
            {
                // Android loads the image by resource name, and the other platforms load it from
                // the images folder. The string converts implicitly to FileImageSource.
                iconSource = "qroverlay.png";
            }
            else
            {
                iconSource = "images/qroverlay.png";
            }

            var mainStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // #88000000 is black with alpha 0x88, a little over half opacity, so the camera
            // preview shows dimmed through every panel around the square.
            var topContainer = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = 0,
                Padding = 0
            };

            var bottomContainer = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = 0,
                Padding = 0
            };

            var leftContainer = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = 0,
                Padding = 0
            };

            var rightContainer = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#88000000"),
                Margin = 0,
                Padding = 0
            };

            // The middle row is only as tall as the image. Its left and right panels both use
            // FillAndExpand and share the leftover width equally, which centers the image
            // horizontally.
            var middleContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            // Children are added left to right: left panel, overlay image, right panel.
            middleContainer.Children.Add(leftContainer);

            middleContainer.Children.Add
                (
                    new Image
                    {
                        Source = iconSource,
                        WidthRequest = size,
                        HeightRequest = size,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = 0
                    }
                );

            middleContainer.Children.Add(rightContainer);

            // The bottom band requests a quarter of the screen height and shows the hint in
            // AccentColor with an 8 margin.
            bottomContainer.HeightRequest = App.ScreenHeight * 0.25;
            bottomContainer.Content = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "Scan the code",
                Margin = 8,
                TextColor = (Color)Application.Current.Resources["AccentColor"]
            };

            // The top band requests the same quarter height as the bottom band, which keeps the
            // middle row between two equal bands.
            topContainer.HeightRequest = App.ScreenHeight * 0.25;

            //add the 3 elements to view
            mainStack.Children.Add(topContainer);
            mainStack.Children.Add(middleContainer);
            mainStack.Children.Add(bottomContainer);

            return mainStack;
        }

        /// <summary>
        /// Returns the toolbar items for the main tabbed pages. Android and UWP get a primary
        /// Search item plus secondary items for the other actions. iOS gets only a Search icon and
        /// a More icon that opens an action sheet with those actions. Any other platform gets an
        /// empty list, and if building throws, the full exception is logged and the items added
        /// before the failure are returned.
        /// </summary>
        public static List<ToolbarItem> GetTabbedPageToolbarItems(string pageName = null)
        {
            var result = new List<ToolbarItem>();

            try
            {
                // Each item takes the next priority in creation order, from 1 for Search to 7 for
                // invite, and 8 for Refresh. Items skipped on desktop still use up their number,
                // so desktop lists have gaps in priority.
                int priority = 1;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.UWP:
                        var searchMenu = new ToolbarItem
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Primary,
                            Text = AppResources.Search
                        };
                        // FileImageSource.FromFile returns an ImageSource, so the cast is needed
                        // to assign Icon. Android names a drawable resource, and UWP names a file
                        // under images.
                        searchMenu.Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("ic_search.png") : FileImageSource.FromFile("images/search.png"));
                        // Search pushes SearchAppPage onto MainPage's navigation stack directly
                        // from the click handler.
                        searchMenu.Clicked += async (s, e) => await Application.Current.MainPage.Navigation.PushAsync(new SearchAppPage());

                        // This item is labelled NewChatToolbarTitle and starts the new chat flow
                        // through ChatManager with two null arguments.
                        var myQRCodeMenu = new ToolbarItem()
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.NewChatToolbarTitle,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("startchat.png") : FileImageSource.FromFile("images/startchat.png"))
                        };
                        myQRCodeMenu.Clicked += (s, e) =>
                        {
                            ChatManager.Instance.HandleNavigateToSelectNewChatPage(null, null);
                        };

                        var newContactMenu = new ToolbarItem()
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.AddFriend,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("addcontact.png") : FileImageSource.FromFile("images/addcontact.png"))
                        };
                        // Navigation to AddContactPage is dispatched to the main thread before
                        // PushAsync.
                        newContactMenu.Clicked += (s, e) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new AddContactPage());
                            });
                        };

                        var groupChatMenu = new ToolbarItem()
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.CreateGroupChat,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("groupadd.png") : FileImageSource.FromFile("images/groupadd.png"))
                        };
                        // Group creation pushes SelectGroupMembersPage on the main thread.
                        groupChatMenu.Clicked += (s, e) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new SelectGroupMembersPage());
                            });
                        };

                        // This item is labelled ScanQRCode and starts the scanner through
                        // DeviceControlManager.
                        var addContactMenu = new ToolbarItem()
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.ScanQRCode,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("scanqrcode.png") : FileImageSource.FromFile("images/scanqrcode.png"))
                        };
                        addContactMenu.Clicked += (s, e) =>
                        {
                            DeviceControlManager.Instance.ScanQRCode();
                        };

                        // This item uses the same QR icon as the scan item but starts
                        // ScanQRCodeLogin instead.
                        var loginUwpMenu = new ToolbarItem()
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.LoginUWP,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("scanqrcode.png") : FileImageSource.FromFile("images/scanqrcode.png"))
                        };
                        loginUwpMenu.Clicked += (s, e) =>
                        {
                            DeviceControlManager.Instance.ScanQRCodeLogin();
                        };

                        //Invite Friends menu item
                        var inviteFriendsMenu = new ToolbarItem
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Secondary,
                            Text = AppResources.InviteContactsPageTitle,
                            Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("invitesmall.png") : FileImageSource.FromFile("images/invitesmall.png"))
                        };
                        // Invite pushes InviteContactsPage with false on the main thread.
                        inviteFriendsMenu.Clicked += (s, e) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new InviteContactsPage(false));
                            });
                        };

                        //Add non-platform depedent menu items
                        result.Add(searchMenu);
                        // Search, new chat, add friend and group chat are added on both Android
                        // and UWP regardless of idiom.
                        result.Add(myQRCodeMenu);
                        result.Add(newContactMenu);
                        result.Add(groupChatMenu);

                        //Platform-dependent menu items
                        if (Device.Idiom != TargetIdiom.Desktop)
                            result.Add(addContactMenu);
                        if (Device.Idiom != TargetIdiom.Desktop)
                            result.Add(loginUwpMenu);

                        result.Add(inviteFriendsMenu);

                        //Add ContactsPageExtentions
                        if (pageName == nameof(ContactsPage))
                        {
                            var refresh = new ToolbarItem
                            {
                                Priority = priority++,
                                Order = ToolbarItemOrder.Secondary,
                                Text = AppResources.Refresh,
                                Icon = (FileImageSource)(Device.RuntimePlatform == Device.Android ? FileImageSource.FromFile("refresh.png") : FileImageSource.FromFile("images/refresh.png"))
                            };
                            // Refresh calls FriendManager.LoadContactList with false and true
                            // directly from the click handler.
                            refresh.Clicked += (s, e) => FriendManager.Instance.LoadContactList(false, true);

                            result.Add(refresh);
                        }

                        break;
                    // The iOS items have icons but no text, and both are primary items.
                    case Device.iOS:
                        var iosSearchMenu = new ToolbarItem
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Primary,
                            Icon = (FileImageSource)FileImageSource.FromFile("images/ic_search.png")
                        };
                        iosSearchMenu.Clicked += async (s, e) => await Application.Current.MainPage.Navigation.PushAsync(new SearchAppPage());

                        var moreMenu = new ToolbarItem
                        {
                            Priority = priority++,
                            Order = ToolbarItemOrder.Primary,
                            Icon = (FileImageSource)FileImageSource.FromFile("images/ic_more_add.png")
                        };
                        // The More item's handler is the static ShowMoreItems_iOS, so it captures
                        // no state from this method.
                        moreMenu.Clicked += ShowMoreItems_iOS;

                        result.Add(iosSearchMenu);
                        result.Add(moreMenu);

                        break;
                }
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, is logged here, unlike the banner
                // builders, which log only the message.
                LogManager.Instance.Log($"CommonTemplates - GetTabbedPageToolbarItems ERROR: {ex.ToString()}");
            }

            return result;
        }

        /// <summary>
        /// Shows an action sheet with the secondary actions from the Android and UWP toolbar, each
        /// with an icon from the images folder, plus a Cancel option. Unlike that toolbar, scan and
        /// QR login are always offered. Refresh is added only when, at tap time, MainPage is a
        /// NavigationPage whose current page is a MainTabbedPage whose selected tab is a
        /// ContactsPage. Exceptions are caught and dropped, and on platforms other than iOS nothing
        /// happens.
        /// </summary>
        private static async void ShowMoreItems_iOS(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var iconsPath = "images/startchat.png";
                var addFriendIconPath = "images/addcontact.png";
                var groupAddIconPath = "images/groupadd.png";
                var scanQRCodeIconPath = "images/scanqrcode.png";
                // Both QR entries use the same image path.
                var loginUWPIconPath = "images/scanqrcode.png";
                var inviteFriendsIconPath = "images/invitesmall.png";

                try
                {
                    // The sheet's Cancel option is labelled AppResources.Cancel, and
                    // UseBottomSheet is requested.
                    var actionSheetConfig = new Acr.UserDialogs.ActionSheetConfig()
                    {
                        Cancel = new Acr.UserDialogs.ActionSheetOption(AppResources.Cancel),
                        UseBottomSheet = true
                    };

                    // Each Add call takes the text, the action and the icon path, in that order,
                    // and entries appear in the order they are added.
                    actionSheetConfig.Add
                        (
                            AppResources.NewChatToolbarTitle,
                            () =>
                            {
                                ChatManager.Instance.HandleNavigateToSelectNewChatPage(null, null);
                            },
                            iconsPath
                        );

                    actionSheetConfig.Add
                        (
                            AppResources.AddFriend,
                            () =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new AddContactPage());
                                });
                            },
                            addFriendIconPath
                        );

                    actionSheetConfig.Add
                        (
                            AppResources.CreateGroupChat,
                            () =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new SelectGroupMembersPage());
                                });
                            },
                            groupAddIconPath
                        );

                    actionSheetConfig.Add
                        (
                            AppResources.ScanQRCode,
                            () =>
                            {
                                DeviceControlManager.Instance.ScanQRCode();
                            },
                            scanQRCodeIconPath
                        );

                    actionSheetConfig.Add
                        (
                            AppResources.LoginUWP,
                            () =>
                            {
                                DeviceControlManager.Instance.ScanQRCodeLogin();
                            },
                            loginUWPIconPath
                        );

                    actionSheetConfig.Add
                        (
                            AppResources.InviteContactsPageTitle,
                            () =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new InviteContactsPage(false));
                                });
                            },
                            inviteFriendsIconPath
                        );

                    // The is-checks are joined with &&, so each later cast runs only after the
                    // previous check has passed and always succeeds.
                    if (Application.Current.MainPage is NavigationPage
                        && (Application.Current.MainPage as NavigationPage).CurrentPage is MainTabbedPage
                        && ((Application.Current.MainPage as NavigationPage).CurrentPage as MainTabbedPage).CurrentPage is ContactsPage)
                    {
                        var refreshIconPath = "images/refresh.png";

                        actionSheetConfig.Add
                            (
                                AppResources.Refresh,
                                () =>
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        FriendManager.Instance.LoadContactList(false, true);
                                    });
                                },
                                refreshIconPath
                            );
                    }

                    // The configured sheet is shown through Acr.UserDialogs.
                    Acr.UserDialogs.UserDialogs.Instance.ActionSheet(actionSheetConfig);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Builds a 64 by 64 action button that shows icon as its image and has
        /// onButtonClickedHandler attached to Clicked. When useOriginalImage is false, the button
        /// gets backgroundColor and its image is tinted with iconColor; when it is true, both stay
        /// at their defaults. On failure the full exception is logged and null is returned.
        /// </summary>
        public static ExtendedButton CreateLargeActionButton(Color iconColor, Color backgroundColor, string icon, bool useOriginalImage, string isEnabledBindingPath, EventHandler onButtonClickedHandler)
        {
            try
            {
                var largeButton = new ExtendedButton()
                {
                    TextColor = iconColor,
                    CustomImage = icon,
                };

                largeButton.Clicked += onButtonClickedHandler;

                if (!useOriginalImage)
                {
                    largeButton.BackgroundColor = backgroundColor;
                    largeButton.ImageTintColor = iconColor;
                }

                // IsEnabled is bound only when the path is not blank, and it resolves against the
                // button's BindingContext, so a false source value disables the button.
                if (!string.IsNullOrWhiteSpace(isEnabledBindingPath))
                {
                    largeButton.SetBinding(VisualElement.IsEnabledProperty, isEnabledBindingPath);
                }

                // A corner radius of 32 on a 64 button makes it a circle on Android and iOS, and
                // Android also sets an elevation of 6. UWP keeps square corners and no border.
                // Padding is 8 on Android and 12 on iOS and UWP, and other platforms keep the
                // default size.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        largeButton.WidthRequest = 64;
                        largeButton.HeightRequest = 64;
                        largeButton.CornerRadius = 32;
                        largeButton.Padding = 8;
                        largeButton.Elevation = 6;
                        break;
                    case Device.iOS:
                        largeButton.WidthRequest = 64;
                        largeButton.HeightRequest = 64;
                        largeButton.CornerRadius = 32;
                        largeButton.Padding = 12;
                        largeButton.Margin = new Thickness(0, 0, 0, 0);
                        break;
                    case Device.UWP:
                        largeButton.WidthRequest = 64;
                        largeButton.HeightRequest = 64;
                        largeButton.BorderWidth = 0;
                        largeButton.CornerRadius = 0;
                        largeButton.Padding = 12;
                        largeButton.Margin = new Thickness(0, 0, 0, 0);
                        break;
                }

                return largeButton;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"CommonTemplates - CreateLargeActionButton ERROR: {ex.ToString()}");
                // Callers receive null here, unlike the banner builders, which return an empty
                // StackLayout.
                return null;
            }
        }
    }
}
