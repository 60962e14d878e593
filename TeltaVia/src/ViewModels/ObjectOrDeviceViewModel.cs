/*
 * Represents one selectable list entry that is either a device or an object, keeping its
 * identifiers, name and selection state for binding next to the source model it came from. Whether
 * it counts as a device depends only on DeviceId being non-null.
 */
using TeltaVia.Models.Device;
using TeltaVia.ViewModels.Common;
using TeltaVia.Views.ObservableObjects;

namespace TeltaVia.ViewModels
{
    public class ObjectOrDeviceViewModel : NotifyPropertyChanged
    {
        private string _objectId;
        private string _providerAccountId;
        private string _deviceId;
        private string _name;
        private bool _isSelected;

        /// <summary>
        /// These flags are computed and raise no notification of their own, so a bound view is told
        /// only about DeviceId when it changes; an entry whose DeviceId is null counts as an object
        /// even if ObjectId is null too.
        /// </summary>
        public bool IsDevice => this.DeviceId != null;

        public bool IsObject => !this.IsDevice;

        public ObservableObjectTemplatedType ObservableObjectTemplatedType { get; set; }

        public string ObjectId
        {
            get => _objectId;
            set
            {
                _objectId = value;
                OnPropertyChanged();
            }
        }

        public string ProviderAccountId
        {
            get => _providerAccountId;
            set
            {
                _providerAccountId = value;
                OnPropertyChanged();
            }
        }

        public string DeviceId
        {
            get => _deviceId;
            set
            {
                _deviceId = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The source models are stored separately, and setting them does not update ObjectId,
        /// DeviceId or Name.
        /// </summary>
        public ExtendedObject OriginalObject { get; set; }

        public TeltaVia.Models.Device.ExtendedDevice OriginalDevice { get; set; }
    }
}
