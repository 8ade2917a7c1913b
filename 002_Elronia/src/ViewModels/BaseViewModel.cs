using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Elronia.ViewModels
{
    /// <summary>
    /// Base of the view models (and of the managers the pages bind to): change notification, the
    /// busy flag the activity indicators bind to, and the flag a page sets while it pushes another.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        private bool _isNavigatingForward;
        public bool IsNavigatingForward
        {
            get { return _isNavigatingForward; }
            set
            {
                _isNavigatingForward = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
