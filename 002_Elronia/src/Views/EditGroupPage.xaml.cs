/*
 * Edits a chat room's group image and name. The constructor creates an EditGroupViewModel for the
 * room and sets it as BindingContext before building the toolbar and layout, because the Save item
 * binds to its SaveCommand and the avatar tap uses its SelectRoomImageCommand. The name entry
 * starts from the room's current name. Text changes reach the view model only while they are
 * within App.MAX_USERNAME_LENGTH.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elronia.Resx;
using Elronia.CustomRenderers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.ViewModels;
using Elronia.Templates;
using Xamarin.Essentials;

namespace Elronia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditGroupPage : ContentPage
	{
		EditGroupViewModel _editGroupViewModel;

		BaseEntry _groupSubjectEntry;
		View _roomImage;

		public EditGroupPage(ChatRoom chatRoom)
		{
			InitializeComponent();

			_editGroupViewModel = new EditGroupViewModel(chatRoom);
			BindingContext = _editGroupViewModel;

			CreateToolbarItems();
			CreateLayout();
		}


		/////////////////////
		// Create Toolbars //
		/////////////////////
		void CreateToolbarItems()
		{
			var save = new ToolbarItem
			{
				Text = AppResources.Save,
                Priority = 0,
                Order = ToolbarItemOrder.Primary
			};
			save.SetBinding(MenuItem.CommandProperty, "SaveCommand");
			// Tapping Save also removes focus from the name entry. This handler needs
			// _groupSubjectEntry, which CreateLayout assigns after this method runs but before any
			// tap can happen.
			save.Clicked += ((s, e) => { _groupSubjectEntry.Unfocus(); });

            if (Device.RuntimePlatform == Device.UWP)
            {
                // Only UWP gets an icon on the Save item.
                save.Icon = "images/save.png";
            }

			ToolbarItems.Add(save);
        }

		///////////////////////////////
		// Create Main ContentPage's //
		// Layout (Content Property) //
		///////////////////////////////
		void CreateLayout()
		{
			var scrollView = new ScrollView
            { 
				Orientation = ScrollOrientation.Vertical
			};

            if (Device.RuntimePlatform == Device.iOS)
            {
				scrollView.Padding = App.iOSNavPagePadding;
            }

			var stackLayout = new StackLayout
			{
				Style = (Style)Application.Current.Resources["RegistrationPageContainer"]
			};

            var largeAvatarSize = (double)Application.Current.Resources["LargeAvatarSize"];
            // The avatar binds to RoomImageSource on the view model, and tapping it runs
            // SelectRoomImageCommand.
            _roomImage = CommonTemplates.GetAvatarImage(largeAvatarSize, LayoutOptions.Center, LayoutOptions.Center, new Thickness(4), "RoomImageSource");
			_roomImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = _editGroupViewModel.SelectRoomImageCommand });

			_groupSubjectEntry = new BaseEntry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = _editGroupViewModel.Room.RoomName,
				Placeholder = AppResources.GroupName,
				PlaceholderColor = Color.FromHex(Strings.Instance.EntryPlaceholderColor),
				MaxLength = App.MAX_USERNAME_LENGTH
			};
			_groupSubjectEntry.TextChanged += OnGroupSubjectEntryTextChanged;

			stackLayout.Children.Add(_roomImage);
			stackLayout.Children.Add(_groupSubjectEntry);

			scrollView.Content = stackLayout;

			Content = scrollView;
		}

		void OnGroupSubjectEntryTextChanged(object sender, TextChangedEventArgs e)
		{
			// A null new value is ignored.
			if(e.NewTextValue != null)
			{
				// Text that is too long loses its last character. Setting Text raises TextChanged
				// again, so the trimmed value comes back through this handler and is passed on
				// once it fits. For example, with a limit of 20, a 21-character value is cut to
				// 20, and that value then reaches HandleGroupSubjectTextChanged.
				if (e.NewTextValue.Length > App.MAX_USERNAME_LENGTH)
				{
					_groupSubjectEntry.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
				}
				else
				{
					_editGroupViewModel.HandleGroupSubjectTextChanged(e.NewTextValue);
				}
			}
		}
	}
}
