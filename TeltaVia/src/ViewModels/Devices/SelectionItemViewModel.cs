/*
 * Represents one selectable row in a list: a display name, an identifier and a selected flag, each
 * of which raises a property change when set so a bound view updates.
 */
using Xamarin.Forms;

namespace TeltaVia.ViewModels.Devices
{
    public class SelectionItemViewModel:Common.BaseViewModel
    {
        private bool _isSelected;
       
        private string _id;
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
        
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

 

        /// <summary>
        /// Writes the backing fields directly, so building an item raises no property changes;
        /// isSelected defaults to false.
        /// </summary>
        public SelectionItemViewModel(string name, string id,  bool isSelected = false)
        {

            _name = name;
            _id = id;
            _isSelected = isSelected;
        }
    }
}
