/*
 * Holds one main menu entry's route, icon path and title for binding, and each raises a change
 * notification whenever it is set.
 */
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels
{
    public class MainMenuItemViewModel: BaseViewModel
    {
        private string _route;
        private string _iconPath;
        private string _title;

        /// <summary>
        /// Id is a plain auto-property, so bound views are not notified when it changes.
        /// </summary>
        public string Id { get; set; }

        public string Route 
        {
            get => _route;
            set
            {
                _route = value;
                OnPropertyChanged();
            }
        }

        public string IconPath
        {
            get => _iconPath;
            set
            {
                _iconPath = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged();
            }
        }
    }
}
