using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TeltaVia.ViewModels
{
    /// <summary>
    /// Base for bindable classes: raises PropertyChanged for the named property.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
