/*
 * Gives subclasses INotifyPropertyChanged; a setter passes its property's name to
 * OnPropertyChanged to notify bindings.
 */
using System.ComponentModel;

namespace PanaceaLib
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
