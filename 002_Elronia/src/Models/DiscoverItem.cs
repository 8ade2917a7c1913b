using Xamarin.Forms;

namespace Elronia.Models
{
    /// <summary>
    /// One row of the Discover list: its icon, title and description, the command its tap runs,
    /// and whether its feature is on.
    /// </summary>
    public class DiscoverItem : BaseModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public ImageSource IconImageSource { get; set; }

        public Command TappedCommand { get; set; }

        private DiscoverItemState _state = DiscoverItemState.Off;
        public DiscoverItemState State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged(nameof(State)); }
        }

        public void TurnOn()
        {
            State = DiscoverItemState.On;
        }

        public void TurnOff()
        {
            State = DiscoverItemState.Off;
        }
    }
}
