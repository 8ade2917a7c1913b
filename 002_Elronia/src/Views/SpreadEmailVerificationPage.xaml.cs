/*
 * Asks the user for the verification code sent to a given email address. The constructor creates
 * the view model with that address, sets it as the binding context and builds the layout straight
 * away. The code entry's maximum length, text and enabled state, and the verify button's enabled
 * state, all come from view model bindings. Text changes and button clicks are forwarded to view
 * model handlers, so the rules for when verification is allowed live there.
 */
using Xamarin.Forms;
using Elronia.Resx;
using Elronia.ViewModels;
using System;
using Elronia.Managers;
using Elronia.CustomRenderers;

namespace Elronia.Views
{
	public partial class SpreadEmailVerificationPage : ContentPage
    {
        /// <summary>
        /// Holds the address, the entry text and the enabled flags; every user action on this page
        /// is passed to it.
        /// </summary>
        SpreadEmailVerificationViewModel _spreadEmailVerificationViewModel;

        // UI
        BaseEntry _verificationCodeEntry;
        ExtendedButton _verifyButton;

		public SpreadEmailVerificationPage (string email)
		{
			InitializeComponent();

            _spreadEmailVerificationViewModel = new SpreadEmailVerificationViewModel(email);

            BindingContext = _spreadEmailVerificationViewModel;

            // Called after BindingContext is set, so the bindings and the formatted address in the
            // second label use the view model created above.
            CreateLayout();
        }

        void CreateLayout()
        {
            Title = AppResources.SpreadEmailVerificationPageTitle;

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Spacing = 8
            };

            // FORMATTING
            switch (Device.RuntimePlatform)
            {
                case "Android":
                {

                    stackLayout.Padding = 8;

                    break;
                }

                // On iOS each side of the padding is App.iOSNavPagePadding plus 8; other platforms
                // use a flat 8.
                case "iOS":
                {
                    var padding = App.iOSNavPagePadding;
                    stackLayout.Padding = new Thickness(padding.Left + 8, 
                                                        padding.Top + 8, 
                                                        padding.Right + 8, 
                                                        padding.Bottom + 8);
                    break;
                }

                case "UWP":
                default:
                {

                    stackLayout.Padding = 8;

                    break;
                }
            }

            var messageLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = AppResources.SpreadEmailVerifyDescription,
                FontSize = 20,
                Margin = 0
            };

            // The sent-to text is formatted once with the view model's Email, so it does not
            // follow later changes to that property.
            var messageLabel2 = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = string.Format(AppResources.SpreadEmailVerifySentText, _spreadEmailVerificationViewModel.Email),
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                Margin = 0
            };

            var enterCodeHereLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = AppResources.SpreadEmailVerifyEnterCodeHere,
                FontSize = (double)Application.Current.Resources["ListItemTextDetailSize"],
                FontAttributes = FontAttributes.Bold,
                Margin = 0
            };

            // MaxLength 10 is only an initial value; the binding below replaces it with
            // VerificationEntryMaxLength.
            _verificationCodeEntry = new BaseEntry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLength = 10,
                Margin = 0,
                WidthRequest = 200,
                FontSize = 24,
                Text = string.Empty
            };

            _verificationCodeEntry.SetBinding(BaseEntry.MaxLengthProperty, "VerificationEntryMaxLength");

            // The two-way binding keeps VerificationEntryText in step with typing, and the
            // TextChanged handler also passes the current text to the view model.
            _verificationCodeEntry.SetBinding(Entry.TextProperty, new Binding("VerificationEntryText", BindingMode.TwoWay));

            _verificationCodeEntry.SetBinding(IsEnabledProperty, "IsVerificationEntryEnabled");

            _verificationCodeEntry.TextChanged += OnVerificationCodeEntryTextChanged;

            _verifyButton = new ExtendedButton
            {
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                Text = AppResources.Verify
            };

            // Verify is enabled only through IsVerificationButtonEnabled; nothing on this page
            // toggles it directly.
            _verifyButton.SetBinding(IsEnabledProperty, "IsVerificationButtonEnabled");
            _verifyButton.Clicked += OnVerifyButtonClicked;

            stackLayout.Children.Add(messageLabel);
            stackLayout.Children.Add(messageLabel2);
            stackLayout.Children.Add(enterCodeHereLabel);
            stackLayout.Children.Add(_verificationCodeEntry);
            stackLayout.Children.Add(_verifyButton);

            Content = stackLayout;
        }

        void OnVerificationCodeEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Reads the entry's current Text instead of the event arguments; Text already holds
            // the new value when this event fires.
            _spreadEmailVerificationViewModel.HandleVerificationEntryTextChanged(_verificationCodeEntry.Text);
        }

        void OnVerifyButtonClicked(object sender, EventArgs e)
        {
            // The view model decides what verifying does; the page adds no checks of its own.
            _spreadEmailVerificationViewModel.HandleVerificationButtonClicked();
        }
    }
}
