using System.ComponentModel;

namespace Elronia.Models
{
    /// <summary>
    /// Base of the bound models: raises PropertyChanged for the named property.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
