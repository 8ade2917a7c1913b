/*
 * Shows the user's QR code, which ZXing draws from the view model's QRCodeJsonData, above a
 * caption bound to ScanMyQRCode. A Save toolbar item passes the request to the view model's
 * SaveQRCodeImage. The toolbar item is added on Android and iOS; on UWP it gets an icon but is
 * never added to the toolbar.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Elronia.ViewModels;

using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Elronia.Views
{
    public partial class MyQRCodePage : ContentPage
    {
        MyQRCodeViewModel _myQRCodeViewModel;

        /// <summary>
        /// The binding context is set before CreateLayout so the caption binding has a source when
        /// it is created.
        /// </summary>
        public MyQRCodePage()
        {
            InitializeComponent();

            _myQRCodeViewModel = new MyQRCodeViewModel();
            BindingContext = _myQRCodeViewModel;

            Title = _myQRCodeViewModel.Title;

            CreateToolbarItems();
            CreateLayout();
        }

        /// <summary>
        /// Each platform gets its own icon path; the UWP case sets an icon but does not add the
        /// item, so UWP shows no save button.
        /// </summary>
        private void CreateToolbarItems()
        {
            ToolbarItem downloadButton = new ToolbarItem
            {
                Text = Resx.AppResources.Save,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            downloadButton.Clicked += OnSaveQRCodeItemClicked;

            switch (Device.RuntimePlatform)
            {
                case "Android":
                    downloadButton.Icon = (FileImageSource)"ic_file_download.png";
                    this.ToolbarItems.Add(downloadButton);
                    break;
                case "iOS":
                    downloadButton.Icon = (FileImageSource)"images/download.png";
                    this.ToolbarItems.Add(downloadButton);
                    break;
                case "UWP":
                    downloadButton.Icon = (FileImageSource)"images/save.png";
                    break;
            }
        }

        private void CreateLayout()
        {
            StackLayout mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            this.BackgroundColor = Color.White;

            StackLayout barcodeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = -200
            };

            // The barcode view fills the space left over by the empty spacer layout above it.
            ZXingBarcodeImageView barcodeView = new ZXingBarcodeImageView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            barcodeView.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
            // ZXing encodes the code at 300 by 300 pixels, and the view then scales the image to
            // its size.
            barcodeView.BarcodeOptions.Width = 300;
            barcodeView.BarcodeOptions.Height = 300;
            // The value is copied once, not bound, so later changes to QRCodeJsonData do not
            // redraw the code.
            barcodeView.BarcodeValue = _myQRCodeViewModel.QRCodeJsonData;

            Label labelView = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = -200,
                FontSize = 12
            };
            labelView.SetBinding(Label.TextProperty, nameof(MyQRCodeViewModel.ScanMyQRCode));

            mainLayout.Children.Add(barcodeLayout);
            mainLayout.Children.Add(barcodeView);
            mainLayout.Children.Add(labelView);
            Content = mainLayout;
        }

        /// <summary>
        /// The page holds no image data itself; saving is handled entirely by the view model.
        /// </summary>
        private void OnSaveQRCodeItemClicked(object sender, EventArgs e)
        {
            _myQRCodeViewModel.SaveQRCodeImage();
        }
    }
}
