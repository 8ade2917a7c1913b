/*
 * Lets the user pick files from a list by tapping a row or its checkbox. Either way, the choice is
 * reported to the view model's SelectedFile with the item's Attachment. The list is bound to the
 * view model's FileList, and the Done toolbar button is bound to its DoneFile command. The view
 * model set as BindingContext therefore drives both the items and the finishing action.
 */
using System;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.ViewModels.EmailViewModels;
using Xamarin.Forms;
using CheckBox = Elronia.CustomRenderers.CheckBox;

namespace Elronia.Views.EmailViews
{
    public partial class PickDataBaseFileiOS : ContentPage
    {
        public PickDataBaseFileiOSViewModel _pickFileViewModel;

		public ExtendedListView _fileList;

		public PickDataBaseFileiOS()
        {
            InitializeComponent();
            // The view model becomes the BindingContext before the toolbar and the list are built,
            // so their "DoneFile" and "FileList" bindings resolve against it.
            _pickFileViewModel = new PickDataBaseFileiOSViewModel();
            this.BindingContext =_pickFileViewModel;
            CreateToolbarItem();
            CreateLayout();
        }

        void CreateLayout()
        {
			StackLayout stackLayout = new StackLayout
			{
				Margin = 0,
				Padding = Device.RuntimePlatform == Device.iOS ? Elronia.App.iOSNavPagePadding : 0,
				Spacing = 4
			};

			// RecycleElement reuses cells, so every row value comes through bindings in the
			// template instead of being set per item.
			_fileList = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = GetListDataItemTemplate(),
				BackgroundColor = Color.FromHex("00FFFFFF"),
                DragBackground = Color.FromHex("00FFFFFF"),
                PlaceholderBackground = Color.FromHex("00FFFFFF"),
                PointerOverBackground = Color.FromHex("00FFFFFF"),
                PressedBackground = Color.FromHex("00FFFFFF"),
                SelectedBackground = Color.FromHex("00FFFFFF"),
                SelectedPointerOverBackground = Color.FromHex("00FFFFFF"),
                SelectedPressedBackground = Color.FromHex("00FFFFFF"),
                IsPullToRefreshEnabled = false,
                SeparatorColor = (Color)Application.Current.Resources["SeparatorColor"],
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            _fileList.ItemSelected += FileListSelected;
            _fileList.SetBinding(ListView.ItemsSourceProperty, "FileList");
            stackLayout.Children.Add(_fileList);
            this.Content = stackLayout;
        }

        void CreateToolbarItem()
        {
            var toolbarItem = new ToolbarItem
            {
                Text = Resx.AppResources.Done,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };

            toolbarItem.SetBinding(MenuItem.CommandProperty, "DoneFile");

            this.ToolbarItems.Add(toolbarItem);
        }

        DataTemplate GetListDataItemTemplate (){
            return new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Spacing = 4,
                    Padding = new Thickness(8)
                };

                var checkbox = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                checkbox.SetBinding(CheckBox.CheckedProperty, "IsSelected");
				// Every cell the template creates gets this handler; the handler finds its item
				// through the checkbox's BindingContext, which changes as recycled cells are
				// rebound.
				checkbox.CheckedChanged += OnCheckedChanged;

                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    checkbox.Margin = 4;
                }
                
                stackLayout.Children.Add(checkbox);

				// A fixed 40 by 40 picture cropped with AspectFill, so rows line up whatever size
				// FilePicture has.
				Image image = new Image
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    WidthRequest = 40,
                    HeightRequest = 40,
					Aspect = Aspect.AspectFill,
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Start
                };
                image.SetBinding(Image.SourceProperty, "FilePicture");

                stackLayout.Children.Add(image);

				StackLayout sl = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Start
				};

				Label fileNameLabel = new Label
                {
                    TextColor = Color.Black
                };
                fileNameLabel.SetBinding(Label.TextProperty, "Attachment.FileName");

                Label fileSizeLabel = new Label
                {
                    TextColor = Color.Gray,
                    FontSize = 10
                };
                fileSizeLabel.SetBinding(Label.TextProperty, "FileSize");

                sl.Children.Add(fileNameLabel);
                sl.Children.Add(fileSizeLabel);

                stackLayout.Children.Add(sl);

                ViewCell viewCell = new ViewCell
                {
                    View = stackLayout
                };

                return viewCell;
            });
        }

        private void OnCheckedChanged(object sender, bool isChecked)
        {
            try
            {
                // The binding context is expected to be a PickFileItemModel; anything else leaves
                // item null, and the resulting exception is logged.
                var item = ((CheckBox)sender).BindingContext as PickFileItemModel;

                var attachment = item.Attachment;

                _pickFileViewModel.SelectedFile(attachment, isChecked);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PickDataBaseFileiOS - OnCheckboxChanged ERROR: " + ex.Message);
            }
        }

		private void FileListSelected(object sender, EventArgs e)
        {
			try
			{
				// Clearing the selection lets the same row be tapped again to toggle it. Clearing
				// raises ItemSelected once more with no item, which the null check below turns
				// into an early return.
				var selected = ((ListView)sender).SelectedItem;
				((ListView)sender).SelectedItem = null;
				var item = selected as PickFileItemModel;
				if (item == null)
					return;

				// Tapping a row flips its selection. The loop finds the same object in FileList by
				// reference and sets the same value on it. The list is then assigned back to the
				// view model before the choice is reported.
				item.IsSelected = !item.IsSelected;

				var filelist = _pickFileViewModel.FileList;
				foreach (var f in filelist)
				{
					if (f == item)
					{
						f.IsSelected = item.IsSelected;
						break;
					}
				}
				_pickFileViewModel.FileList = filelist;
                _pickFileViewModel.SelectedFile(item.Attachment, item.IsSelected);
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log("PickDataBaseFileiOS - FileListSelected ERROR: " + ex.Message);
			}
		}
	}
}
