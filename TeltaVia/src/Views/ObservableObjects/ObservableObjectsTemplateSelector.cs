/*
 * Picks which of three settable data templates renders an item, based on the item's templated-type
 * value; items that aren't an ObjectOrDeviceViewModel get no template.
 */
using TeltaVia.ViewModels;
using Xamarin.Forms;

namespace TeltaVia.Views.ObservableObjects
{
    public class ObservableObjectsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Unset templates stay null, so their matching case returns null.
        /// </summary>
        public DataTemplate ObjectDataTemplate { get; set; }

        public DataTemplate DeviceDataTemplate { get; set; }

        public DataTemplate BeaconDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is ObjectOrDeviceViewModel objectOrDeviceViewModel))
            {
                return null;
            }

            switch (objectOrDeviceViewModel.ObservableObjectTemplatedType)
            {

                // None and any unlisted enum value both yield no template rather than a fallback.
                case ObservableObjectTemplatedType.None: return null;
                case ObservableObjectTemplatedType.Object: return ObjectDataTemplate;
                case ObservableObjectTemplatedType.Device: return DeviceDataTemplate;
                case ObservableObjectTemplatedType.Beacon: return BeaconDataTemplate;
                default: return null;
            }
        }
    }
}
