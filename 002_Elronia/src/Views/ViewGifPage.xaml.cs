/*
 * Shows a chat GIF inside a CustomWebView on a black background, with the HTML supplied by a
 * ViewGifViewModel built from the ChatImage. The page gives the view model the web view's
 * EvaluateJavaScriptAsync as a delegate and subscribes HandleMessagePosted to MessagePosted, so
 * script calls and posted messages pass between view model and web view.
 */
using Elronia.CustomRenderers;
using Elronia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewGifPage : ContentPage
    {
        #region Private variables

        ViewGifViewModel _viewModel;

        CustomWebView _webView;

        #endregion

        #region Constructors

        public ViewGifPage(Models.ChatImage chatImage)
        {
            InitializeComponent();

            _viewModel = new ViewGifViewModel(chatImage);

            CreateLayout();
        }

        #endregion

        #region Private methods

        void CreateLayout()
        {
            _webView = new CustomWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HtmlSource = _viewModel.GetSource()
            };
            // The view model receives the script-evaluation method as a delegate rather than a
            // reference to the web view itself.
            _viewModel.SetEvaluateJavascriptMethod(_webView.EvaluateJavaScriptAsync);
            _webView.MessagePosted += _viewModel.HandleMessagePosted;

            var container = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Content = _webView
            };

            Content = container;
        }

        #endregion
    }
}
