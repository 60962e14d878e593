/*
 * Backs the page that lists observable objects and their devices as one flat list, and handles
 * refresh, rename, device selection and deletion of rows. Each change goes through the object
 * provider and then reloads from it, rebuilding the whole collection so every row's selection mark
 * is recomputed. The active device is shared state: it decides which row is selected, blocks
 * deleting what is in use, and is resynchronized after a selection or deletion. Without an active
 * device, resuming sends the user to the type selection page instead of loading anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Messages;
using TeltaVia.Models.Device;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels
{
    public class ObservableObjectsPageViewModel : BasePageViewModel
    {
        private readonly IRouter _router;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IActiveDevice _activeDevice;
        private readonly IUserInteraction _userInteraction;
        private readonly IMessagingCenter _messagingCenter;

        /// <summary>
        /// Replaced as a whole on every reload rather than edited in place; the view learns of it
        /// through the setter's property change.
        /// </summary>
        private ObservableCollection<ObjectOrDeviceViewModel> _objectOrDevices;
        private bool _isLoading;

        public ObservableObjectsPageViewModel(
            IRouter router,
            IObservableObjectProvider observableObjectProvider,
            IToastPresenter toastPresenter,
            IActiveDevice activeDevice,
            IUserInteraction userInteraction,
            IMessagingCenter messagingCenter)
        {
            _router = router;
            _observableObjectProvider = observableObjectProvider;
            _toastPresenter = toastPresenter;
            _activeDevice = activeDevice;
            _userInteraction = userInteraction;
            _messagingCenter = messagingCenter;

            RouteToObjectTypeSelectCommand = new AsyncCommand(RouteToObjectTypeSelect, CanRouteToObjectTypeSelect);
            RefreshObjectsCommand = new AsyncCommand(RefreshObjectsAsync);
            EditObjectCommand = new AsyncCommand<ObjectOrDeviceViewModel>(EditObjectAsync);
            SelectDeviceCommand = new AsyncCommand<ObjectOrDeviceViewModel>(SelectDevice, CanSelectDevice);
            DeleteObjectCommand = new AsyncCommand<ObjectOrDeviceViewModel>(DeleteObjectOrDeviceAsync, CanDeleteObjectOrDevice);

            // Starts empty so bindings have a collection before the first load in ResumeAsync.
            ObjectOrDevices = new ObservableCollection<ObjectOrDeviceViewModel>();
        }

        public override async Task ResumeAsync()
        {
            var ct = CancellationToken.None;

            // Without an active device nothing is loaded and base.ResumeAsync is skipped; the
            // method returns right after routing to type selection.
            if (_activeDevice.DeviceId == null)
            {
                await Task.Delay(50, ct);
                await _router.RouteAsync<bool>(Routes.ObservableObjectsSelectType(), ct);
                return;
            }

            try
            {
                _log.Trace("InitializeAsync: Started.");
                IsLoading = true;

                // RefreshObjectOrDevicesCollection logs and toasts its own errors, so the catch
                // below only sees failures outside it, and finally clears IsLoading either way.
                await RefreshObjectOrDevicesCollection(ct);

                _log.Debug("InitializeAsync: Finished.");
            }
            catch (Exception e)
            {
                _log.Error($"InitializeAsync: Failed, {e.Message}.");
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }

            await base.ResumeAsync();

            // The base resume runs only after the list is loaded, and DoConnectivityData follows
            // after a further 200 ms pause.
            await Task.Delay(200, ct); 
            DoConnectivityData();
        }


        private async Task RefreshObjectOrDevicesCollection(CancellationToken ct)
        {
            try
            {
                var objects = await _observableObjectProvider.GetObservableObjectsCachedAsync(ct);
                // Newest objects by Created come first. The devices inside each object are ordered
                // separately, oldest first, in ToObjectOrDeviceObservableCollection.
                ObjectOrDevices = ToObjectOrDeviceObservableCollection(objects.OrderByDescending(obj => obj.Created));
            }
            catch (Exception e)
            {
                // Cancellation is also caught here, so callers never get an exception from a
                // reload, and the previous collection stays bound.
                _log.Error(e.Message);
                _toastPresenter.ShowToast(e.Message);
            }
        }


        public ObservableCollection<ObjectOrDeviceViewModel> ObjectOrDevices
        {
            get => _objectOrDevices;
            set
            {
                _objectOrDevices = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                // Re-evaluates the type-select command, so it is disabled for as long as IsLoading
                // is true.
                RouteToObjectTypeSelectCommand.ChangeCanExecute();
                OnPropertyChanged();
            }
        }


        public AsyncCommand RouteToObjectTypeSelectCommand { get; set; }

        bool CanRouteToObjectTypeSelect() => !IsLoading;

        private async Task RouteToObjectTypeSelect(CancellationToken ct)
        {
            await _router.RouteAsync<bool>(Routes.ObservableObjectsSelectType(), ct);
        }
        
        
        public AsyncCommand RefreshObjectsCommand { get; set; }

        public async Task RefreshObjectsAsync(CancellationToken ct)
        {
            IsLoading = true;
            // Unlike ResumeAsync, this path invalidates the provider's cache before reading the
            // object list.
            _observableObjectProvider.InvalidateCache();
            await RefreshObjectOrDevicesCollection(ct);
            // Reached even when the reload fails, because the reload catches its own exceptions.
            IsLoading = false;
        }
        


        public AsyncCommand<ObjectOrDeviceViewModel> EditObjectCommand { get; set; }

        async Task EditObjectAsync(ObjectOrDeviceViewModel obj, CancellationToken ct)
        {
            // The rename page returns a string. Null, or a name equal to the current one under
            // case-sensitive Equals, ends the edit without calling the provider.
            var newObjectName = await _router.RouteAsync<string>(Routes.ChangeObjectName(obj.Name), ct);
            if (newObjectName == null || obj.Name.Equals(newObjectName))
            {
                return;
            }
            
            try
            {
                await _observableObjectProvider.RenameObjectAsync(newObjectName, obj.ObjectId, ct);
                // Reloading after the rename reads the renamed data back from the provider, with
                // the cache invalidated first.
                await RefreshObjectsAsync(ct);

                // When the renamed object owns the active device, the active device's object name
                // is updated and a DeviceSelectedMessage carrying the unchanged DeviceId is sent
                // to its subscribers.
                if (obj.ObjectId.Equals(_activeDevice.ObjectId))
                {
                    _activeDevice.ObjectName = newObjectName;
                    _messagingCenter.Send(_activeDevice, nameof(DeviceSelectedMessage), new DeviceSelectedMessage { DeviceId = _activeDevice.DeviceId });
                }
            }
            catch (Exception e)
            {
                _log.Error($"RenameObjectAsync Id = {obj.ObjectId}, newName = {newObjectName}: Failed, {e.Message}.");
                _toastPresenter.ShowToast(e.Message);
            }
        }
        
        

        public AsyncCommand<ObjectOrDeviceViewModel> SelectDeviceCommand { get; set; }

        private bool CanSelectDevice(ObjectOrDeviceViewModel obj)
        {
            // Only a device row that isn't already selected qualifies, and only while
            // HasInternetConnection is true.
            return obj != null && obj.IsDevice && !obj.IsSelected && HasInternetConnection;
        }

        private async Task SelectDevice(ObjectOrDeviceViewModel device, CancellationToken ct)
        {
            // The chosen row is marked selected before synchronizing, so the list shows the choice
            // while the call runs.
            foreach(var obj in ObjectOrDevices)
                obj.IsSelected = obj.DeviceId == device.DeviceId;

            try
            {
                await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct, device.DeviceId);
            }
            catch (Exception e)
            {
                _log.Error($"SelectDevice: Failed, {e.Message}.", e);
                _toastPresenter.ShowToast(e.Message);
                // On failure the marks are reset to match whatever DeviceId _activeDevice still
                // reports.
                foreach(var obj in ObjectOrDevices)
                    obj.IsSelected = obj.DeviceId == _activeDevice.DeviceId;
                return;
            }
            // On success the whole list is rebuilt, and IsSelected is recomputed from the active
            // device's id.
            await RefreshObjectOrDevicesCollection(ct);
            
        }
        

        public AsyncCommand<ObjectOrDeviceViewModel> DeleteObjectCommand { get; set; }

        private bool CanDeleteObjectOrDevice(ObjectOrDeviceViewModel viewModel)
        {
            return viewModel != null;
        }

        private async Task DeleteObjectOrDeviceAsync(ObjectOrDeviceViewModel viewModel, CancellationToken ct)
        {
            // A row that reports neither IsObject nor IsDevice is ignored.
            if (viewModel.IsObject)
            {
                await DeleteObjectAsync(viewModel, ct);
            }
            else if (viewModel.IsDevice)
            {
                await DeleteDeviceAsync(viewModel, ct);
            }
        }


        private async Task DeleteObjectAsync(ObjectOrDeviceViewModel viewModel, CancellationToken ct)
        {
            try
            {
                _log.Trace("DeleteObject: Started.");
                
                // The object is looked up by ObjectId in the provider's cached list. A missing
                // object, or one with null Devices, throws and ends as a toast through the catch
                // below.
                var obj = (await _observableObjectProvider.GetObservableObjectsCachedAsync(ct)).FirstOrDefault(o => o.Id == viewModel.ObjectId);
                if (obj == null)
                {
                    throw new InvalidOperationException("Объект для удаляемого устройства не найден в кэше или на агрегаторе");
                }

                if (obj.Devices == null)
                {
                    throw new InvalidOperationException("Идентификатор объекта для удаляемого устройства некорректен");
                }

                // Deleting the object that owns the active device is refused with an alert before
                // any confirmation is shown.
                if (obj.Devices.Any(device => device.Id == _activeDevice.DeviceId))
                {
                    await _userInteraction.ShowAlertAsync(Strings.DenyToDeleteCurrentObject, Strings.ErrorTitle);
                    return;
                }

                
                // Only a true result deletes the object. Declining skips the deletion but still
                // runs the sync and reload below.
                if (await _userInteraction.ShowConfirmationAsync(string.Format(Strings.DeleteConfirmationTemplate, viewModel.Name), Strings.DeleteVehicleConfirmationTitle, Strings.OkText, Strings.CancelText))
                {
                    await _observableObjectProvider.DeleteObjectAsync(viewModel.ObjectId, ct);
                }

                // The active device is resynchronized and the list reloaded on every pass that
                // reaches here, confirmed or not.
                await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.Update, ct);
                await RefreshObjectsAsync(ct);

                _log.Debug("DeleteObject: Finished.");
            }
            catch (Exception e)
            {
                _log.Error($"DeleteObject: Failed, {e.Message}.", e);
                _toastPresenter.ShowToast(e.Message);
            }
        }


        private async Task DeleteDeviceAsync(ObjectOrDeviceViewModel viewModel, CancellationToken ct)
        {
            try
            {
                _log.Trace("DeleteDevice: Started.");

                // IsSelected is set when a row's DeviceId equals the active device's id, so this
                // check refuses to delete the active device.
                if (viewModel.IsSelected)
                {
                    await _userInteraction.ShowAlertAsync(Strings.DenyToDeleteCurrentDevice, Strings.ErrorTitle);
                    return;
                }

                var obj = (await _observableObjectProvider.GetObservableObjectsCachedAsync(ct)).FirstOrDefault(o => o.Id == viewModel.ObjectId);
                if (obj == null)
                {
                    throw new InvalidOperationException("Объект для удаляемого устройства не найден в кэше или на агрегаторе");
                }

                if (obj.Devices == null)
                {
                    throw new InvalidOperationException("Идентификатор объекта для удаляемого устройства некорректен");
                }

                // Computed from the cached object before anything is deleted. An object with one
                // device gives true, so confirming removes that device and then the object itself.
                // With two devices, only the chosen device is removed.
                var isOnlyOneDeviceInObject = obj.Devices.Length == 1;

                if (await _userInteraction.ShowConfirmationAsync(string.Format(Strings.DeleteConfirmationTemplate, viewModel.Name), Strings.DeleteDeviceConfirmationTitle, Strings.OkText, Strings.CancelText))
                {
                    await _observableObjectProvider.DeleteDeviceAsync(viewModel.DeviceId, ct);

                    if (isOnlyOneDeviceInObject)
                        await _observableObjectProvider.DeleteObjectAsync(viewModel.ObjectId, ct);

                }

                // As in DeleteObjectAsync, sync and reload run whether or not deletion was
                // confirmed.
                await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.Update, ct);
                await RefreshObjectsAsync(ct);

                _log.Debug("DeleteDevice: Finished.");
            }
            catch (Exception e)
            {
                _log.Error($"DeleteDevice: Failed, {e.Message}.", e);
                _toastPresenter.ShowToast(e.Message);
            }
        }


        /// <summary>
        /// Builds a device row; the type string is compared in lower case, so "beacon" maps to the
        /// beacon template and every other value to the device template.
        /// </summary>
        private ObjectOrDeviceViewModel ToObjectOrDeviceViewModel(ExtendedObject obj, ExtendedDevice device)
        {
            // The == comparison is ordinal, so a Type of "beacon" matches, while "Beacon" or
            // "BEACON" gets the device template.
            const string beacon = "Beacon";
            // IsSelected is fixed when the row is built, which is why each selection or deletion
            // is followed by a full reload to refresh the marks.
            return new ObjectOrDeviceViewModel
            {
                ObjectId = obj.Id,
                DeviceId = device.Id,
                ProviderAccountId = device.ProviderAccountId,

                Name = device.Name,
                IsSelected = device.Id == _activeDevice.DeviceId,
                OriginalObject = obj,
                OriginalDevice = device,
                ObservableObjectTemplatedType = device.Type == beacon.ToLower() ? Views.ObservableObjects.ObservableObjectTemplatedType.Beacon : Views.ObservableObjects.ObservableObjectTemplatedType.Device
            };
        }

        private ObjectOrDeviceViewModel ToObjectOrDeviceViewModel(ExtendedObject obj)
        {
            // Header rows carry only the object's id and name. DeviceId and IsSelected keep their
            // defaults, so this builder never marks a header row selected.
            return new ObjectOrDeviceViewModel
            {
                ObjectId = obj.Id,
                Name = obj.Name,
                OriginalObject = obj,
                ObservableObjectTemplatedType = Views.ObservableObjects.ObservableObjectTemplatedType.Object
            };
        }

        private ObservableCollection<ObjectOrDeviceViewModel> ToObjectOrDeviceObservableCollection(IEnumerable<ExtendedObject> objects)
        {
            // The full list is built first and wrapped once, so the view gets a single collection
            // swap rather than one notification per row.
            var viewModels = new List<ObjectOrDeviceViewModel>();

            foreach (var obj in objects)
            {
                viewModels.Add(ToObjectOrDeviceViewModel(obj));
                // Each object row is followed by its own devices, oldest first. For example,
                // object A holding a device created second and one created first yields A, the
                // first device, then the second.
                viewModels.AddRange(obj.Devices.OrderBy(d => d.Created).Select(device => ToObjectOrDeviceViewModel(obj, device)));
            }
            
            return new ObservableCollection<ObjectOrDeviceViewModel>(viewModels);
        }
    }
}
