/*
 * Builds the feedback form in code: a header row with a character count, a text editor and a
 * submit button, all bound to a FeedbackViewModel. The editor's text flows two-way into the view
 * model. Its TextChanged handler writes the current length back into the view model, and the
 * header label shows it. Enabling of the editor and button is driven by one view model flag.
 * Submitting is left entirely to the view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using ZXing.Net.Mobile.Forms;

using Elronia.Resx;
using Elronia.Helpers;
using Elronia.Managers;
using Elronia.Templates;
using Elronia.CustomRenderers;
using Elronia.ViewModels;
using System.Runtime.ExceptionServices;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; it is both the binding source and the target of the two
        /// event handlers.
        /// </summary>
        FeedbackViewModel _viewModel;

        public FeedbackPage()
        {
            InitializeComponent();

            _viewModel = new FeedbackViewModel();
            // Set before CreateLayout runs, so every binding created there resolves against this
            // view model.
            BindingContext = _viewModel;

            CreateLayout();
        }

        public void CreateLayout()
        {
            try
            {
                // The page title comes from the view model's Title property rather than being
                // fixed here.
                this.SetBinding(ContentPage.TitleProperty, "Title");

                double labelFontSize = 13;
                double contentFontSize = 16;

                var pageContainer = new StackLayout 
                { 
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 4,
                    Margin = new Thickness(8)
                };

                var feedbackLbl = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AppResources.Feedback,
                    FontSize = labelFontSize,
                    FontAttributes = FontAttributes.Bold
                };

                var msgLengthLbl = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = labelFontSize,
                    FontAttributes = FontAttributes.Bold
                };
                // Shows the count that FeedbackEditor_TextChanged pushes into
                // FeedbackEditorLength.
                msgLengthLbl.SetBinding(Label.TextProperty, "FeedbackEditorLength");

                // Two equal star columns put the caption on the left half and the right-aligned
                // count on the right half of one auto-height row.
                var titleCharCountLayout = new Grid { Margin = new Thickness(4, 8, 4, 0) };
                titleCharCountLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                titleCharCountLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                titleCharCountLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                titleCharCountLayout.Children.Add(feedbackLbl, 0, 0);
                titleCharCountLayout.Children.Add(msgLengthLbl, 1, 0);

                var feedbackEditor = new Editor
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    MaxLength = 200,
                    Placeholder = string.Format("Describe your problem in up to {0} characters.", 200),
                    PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
                    FontSize = contentFontSize,
                    HeightRequest = 96,
                    Margin = new Thickness(4, 0)
                };
                // Shares AreControlsEnabled with the submit button, so the view model enables or
                // disables both at once.
                feedbackEditor.SetBinding(Editor.IsEnabledProperty, "AreControlsEnabled");
                // Two-way, so what the user types lands in AdditionalFeedback for the view model
                // to submit.
                feedbackEditor.SetBinding(Editor.TextProperty, "AdditionalFeedback", BindingMode.TwoWay);
                feedbackEditor.TextChanged += FeedbackEditor_TextChanged;

                var submitBtn = new ExtendedButton
                {
                    Style = (Style)Application.Current.Resources["ButtonStyle"],
                };
                submitBtn.SetBinding(Button.TextProperty, "SubmitButtonText");
                submitBtn.SetBinding(Button.IsEnabledProperty, "AreControlsEnabled");
                submitBtn.Clicked += SubmitButton_Clicked;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the top padding is the navigation page's top inset plus the same 8
                    // used on the other sides.
                    pageContainer.Padding = new Thickness(8, App.iOSNavPagePadding.Top + 8, 8, 8);
                }

                pageContainer.Children.Add(titleCharCountLayout);
                pageContainer.Children.Add(feedbackEditor);
                pageContainer.Children.Add(submitBtn);

                Content = pageContainer;
            }
            catch (Exception e)
            {
                // If building the layout throws, the error is only logged and Content is left
                // unset.
                LogManager.Instance.Log("FeedbackPage - CreateLayout ERROR: " + e.ToString());
            }
        }

        void FeedbackEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stored as text because the count label binds to it directly; typing "Hello" gives
            // "5".
            _viewModel.FeedbackEditorLength = e.NewTextValue.Length.ToString();
        }

        void SubmitButton_Clicked(object sender,EventArgs e)
        {
            // Submission, and any validation, happens in the view model.
            _viewModel.HandleSubmitButtonClicked();
        }
    }
}
