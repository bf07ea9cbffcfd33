/*
 * Keeps the microphone device list and sorts each added device into two extra observable lists,
 * one for recommended devices and one for unrecognized ones, by its HeadsetVcDeviceType. AddItem,
 * RemoveItem and ClearDevices extend the base list operations so the two lists track AllDevices.
 * Mic property-change messages from the hub re-file a device when its headset status or display
 * name changes. The public query methods answer questions about AllDevices or about the selected
 * device. A selected device that is a default wrapper is resolved to the device it refers to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.UI.Models;

namespace Brirelor.UI.ViewModels
{
    public class MicrophoneDevicesViewModel : DevicesViewModel
    {
        /// <summary>
        /// Guards AttachHandlers and DeAttachHandlers so each registers or unregisters the hub
        /// handler only once per attach/detach cycle.
        /// </summary>
        private bool _handlersAttached;
        public  ObservableCollection<DeviceViewModel> RecommendedBvcDevices { get; }
        public  ObservableCollection<DeviceViewModel> UnrecognizedBvcDevices { get; }

        #region ctors
        private static MicrophoneDevicesViewModel _instance;

        /// <summary>
        /// The first read creates the shared instance and later reads return that same object; the
        /// constructor stays public, so other instances can still be built.
        /// </summary>
        public static MicrophoneDevicesViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MicrophoneDevicesViewModel();
                return _instance;
            }
        }

        public MicrophoneDevicesViewModel() : base(LogWrapper.GetLogger("MicrophoneDevicesViewModel"))
        {
            RecommendedBvcDevices = new ObservableCollection<DeviceViewModel>();
            UnrecognizedBvcDevices = new ObservableCollection<DeviceViewModel>();
        }
        #endregion

        #region Public virtual functions implementations

        /// <summary>
        /// Unknown ids are ignored; otherwise the event subscription and the session-state
        /// registration happen together, and DetachDeviceListeners undoes both.
        /// </summary>
        protected override void AttachDeviceListeners(string id)
        {
            var device = FindDeviceModelById(id);
            if (device == null)
                return;

            device.SessionStateChanged += Device_SessionStateChanged;
            device.RegisterSessionStateChanged();
        }

        protected override void DetachDeviceListeners(string id)
        {
            var device = FindDeviceModelById(id);
            if (device == null)
                return;

            device.SessionStateChanged -= Device_SessionStateChanged;
            device.UnregisterSessionStateChanged();
        }

        /// <summary>
        /// No message is sent while nothing is selected.
        /// </summary>
        protected override void SendSelectedDeviceChangedMessage()
        {
            if (_selectedDevice != null)
                DataModelFactory.MessageHub.Send(new SelectedMicDeviceChangedMessage(_selectedDevice.AudioDevice), null);
        }

        /// <summary>
        /// The controller is wrapped in a weak reference, so holding it here does not keep it
        /// alive.
        /// </summary>
        protected override System.WeakReference<IBrirelorController> GetBrirelorController()
            => new System.WeakReference<IBrirelorController>(DataModelFactory.BrirelorController(AudioDeviceKind.Microphone));

        protected override AudioDeviceKind Kind => AudioDeviceKind.Microphone;

        public override void AttachHandlers()
        {
            if (_handlersAttached)
                return;

            base.AttachHandlers();

            // The lambda ignores the recipient argument and passes only the changed device and
            // property name to HandleMicDevicePropertyChangedMessage.
            DataModelFactory.MessageHub.Register<MicrophoneDevicesViewModel, MicDevicePropertyChangedMessage>(this, (r, e) =>
            {
                HandleMicDevicePropertyChangedMessage(e.AudioDevice, e.PropertyName);
            });

            _handlersAttached = true;
        }

        public override void DeAttachHandlers()
        {
            if (!_handlersAttached)
                return;

            base.DeAttachHandlers();

            DataModelFactory.MessageHub.UnRegister<MicDevicePropertyChangedMessage>(this, null);

            _handlersAttached = false;
        }

        /// <summary>
        /// On InvalidOperationException the query is retried exactly once; if the retry also
        /// throws, the exception reaches the caller.
        /// </summary>
        public bool AllDevicesAreBvcBlocked()
        {
            try
            {
                return AllDevicesAreBvcBlockedInner();
            }
            catch(InvalidOperationException ex)
            {
                // "Collection was modified; enumeration operation may not execute" - retry
                _logger.LogWarning(ex, "AllDevicesAreBvcBlocked(): AllDevices list was modified while iterating on it");
                return AllDevicesAreBvcBlockedInner();
            }
        }

        /// <summary>
        /// For a default wrapper the answer comes from the referenced device; if that device is not
        /// found, the wrapper's own IsHeadset is used, and no selection gives false.
        /// </summary>
        public bool SelectedDeviceIsBvcAllowed()
        {
            var referenceDevice = GetReferencedDevice();
            if (referenceDevice != null)
                return referenceDevice.IsHeadset;

            return SelectedDevice?.IsHeadset ?? false;
        }

        /// <summary>
        /// With no selection the null-conditional yields null, which does not equal Undefined, so
        /// the result is false.
        /// </summary>
        public bool SelectedDeviceIsBvcUndefined()
        {
            var referenceDevice = GetReferencedDevice();
            if (referenceDevice != null)
                return referenceDevice.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.Undefined;

            return SelectedDevice?.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.Undefined;
        }

        public bool HasBvcAllowedDevice()
        {
            try
            {
                return HasBvcAllowedDeviceInner();
            }
            catch (InvalidOperationException ex)
            {
                // "Collection was modified; enumeration operation may not execute" - retry
                _logger.LogWarning(ex, "HasBvcAllowedDevice(): AllDevices list was modified while iterating on it");
                return HasBvcAllowedDeviceInner();
            }
        }

        public bool HasBvcUndefinedDevice()
        {
            try
            {
                return HasBvcUndefinedDeviceInner();
            }
            catch (InvalidOperationException ex)
            {
                // "Collection was modified; enumeration operation may not execute" - retry
                _logger.LogWarning(ex, "HasBvcUndefinedDevice(): AllDevices list was modified while iterating on it");
                return HasBvcUndefinedDeviceInner();
            }
        }

        /// <summary>
        /// Devices treated as system default are left out; if none remain, All returns true, so an
        /// empty or default-only list counts as all blocked.
        /// </summary>
        private bool AllDevicesAreBvcBlockedInner()
        {
            return AllDevices.Where(device => !device.AudioDevice.TreatAsSystemDefault)
                             .All(device => device.AudioDevice.IsBlocked);
        }

        /// <summary>
        /// Any on an empty filtered sequence returns false, so a list holding only default devices
        /// has no allowed device.
        /// </summary>
        private bool HasBvcAllowedDeviceInner()
        {
            return AllDevices.Where(device => !device.AudioDevice.TreatAsSystemDefault)
                             .Any(device => device.IsHeadset);
        }

        private bool HasBvcUndefinedDeviceInner()
        {
            return AllDevices.Where(device => !device.AudioDevice.TreatAsSystemDefault)
                             .Any(device => device.AudioDevice.HeadsetVcDeviceType == HeadsetVcDeviceType.Undefined);
        }

        #endregion

        #region Private helper functions

        /// <summary>
        /// SystemBlocked and AdminBlocked devices go into neither list; SystemAllowed and
        /// AdminAllowed go to the recommended list; every other type, Undefined included, goes to
        /// the unrecognized list.
        /// </summary>
        private void AddBvcDevice(DeviceViewModel deviceViewModel)
        {
            if (IsBlockedBvcDeviceType(deviceViewModel.AudioDevice.HeadsetVcDeviceType))
                return;

            if (IsRecommendedBvcDeviceType(deviceViewModel.AudioDevice.HeadsetVcDeviceType))
                AddRecommendedBvcDevice(deviceViewModel);
            else
                AddUnrecognizedBvcDevice(deviceViewModel);
        }

        /// <summary>
        /// Default devices are never listed.
        /// </summary>
        private void AddRecommendedBvcDevice(DeviceViewModel deviceViewModel)
        {
            if (deviceViewModel.AudioDevice.TreatAsSystemDefault)
            {
                _logger.LogTrace("AddRecommendedBvcDevice. Skipping default device... Name: " + deviceViewModel.RawDisplayName);
                return;
            }

            // A device whose Id is already in the list is not added again, so a repeated AddItem
            // or a re-file does not create duplicates.
            var existedDevice = RecommendedBvcDevices.FirstOrDefault(itm => string.Compare(itm.Id, deviceViewModel.Id) == 0);
            if (existedDevice != null)
                return;

            _logger.LogInfo("AddRecommendedBvcDevice. Name: " + deviceViewModel.DisplayName);

            // Called from main thread or from the external one, we need to handle it
            _dispatcher.Invoke(() =>
            {
                RecommendedBvcDevices.Add(deviceViewModel);
            });
        }

        private void AddUnrecognizedBvcDevice(DeviceViewModel deviceViewModel)
        {
            if (deviceViewModel.AudioDevice.TreatAsSystemDefault)
            {
                _logger.LogTrace("AddUnrecognizedBvcDevice. Skipping default device... Name: " + deviceViewModel.RawDisplayName);
                return;
            }
            // Here the match is on the stored item's AudioDevice.Id, while the recommended list
            // matches on the view model's Id.
            var existedDevice = UnrecognizedBvcDevices.FirstOrDefault(itm => string.Compare(itm.AudioDevice.Id, deviceViewModel.Id) == 0);
            if (existedDevice != null)
                return;

            _logger.LogInfo("AddUnrecognizedBvcDevice. Name: " + deviceViewModel.DisplayName);

            // Called from main thread or from the external one, we need to handle it
            _dispatcher.Invoke(() =>
            {
                UnrecognizedBvcDevices.Add(deviceViewModel);
            });

        }

        /// <summary>
        /// Matching is by AudioDevice.Id, so the list entry is found even when the caller holds a
        /// different view model object for the same device.
        /// </summary>
        private void RemoveRecommendedBvcDevice(IAudioDeviceModel audioDeviceModel)
        {
            if (audioDeviceModel.TreatAsSystemDefault)
            {
                _logger.LogTrace("RemoveRecommendedBvcDevice. Skipping default device... Name: " + audioDeviceModel.RawDisplayName);
                return;
            }
            var device = RecommendedBvcDevices.FirstOrDefault(itm => string.Compare(itm.AudioDevice.Id, audioDeviceModel.Id) == 0);

            if (device == null)
                return;

            _logger.LogInfo("RemoveRecommendedBvcDevice. Name: " + audioDeviceModel.DisplayName + ", audioDevice.Id: " + audioDeviceModel.Id);

            _dispatcher.Invoke(() =>
            {
                RecommendedBvcDevices.Remove(device);
            });
        }

        private void RemoveUnrecognizedBvcDevice(IAudioDeviceModel audioDeviceModel)
        {
            if (audioDeviceModel.TreatAsSystemDefault)
            {
                _logger.LogTrace("RemoveUnrecognizedBvcDevice. Skipping default device... Name: " + audioDeviceModel.RawDisplayName);
                return;
            }
            var device = UnrecognizedBvcDevices.FirstOrDefault(itm => string.Compare(itm.AudioDevice.Id, audioDeviceModel.Id) == 0);

            if (device == null)
                return;

            _logger.LogInfo("RemoveUnrecognizedBvcDevice. Name: " + audioDeviceModel.DisplayName + ", audioDevice.Id: " + audioDeviceModel.Id);

            _dispatcher.Invoke(() =>
            {
                UnrecognizedBvcDevices.Remove(device);
            });
        }

        /// <summary>
        /// The list is chosen from the device's current type. A device filed under one type and
        /// later changed to another is therefore looked for in the wrong list; the property-change
        /// handler avoids this by removing from both lists.
        /// </summary>
        private void RemoveBvcDevice(IAudioDeviceModel audioDeviceModel)
        {
            if (IsBlockedBvcDeviceType(audioDeviceModel.HeadsetVcDeviceType))
                return;

            if (IsRecommendedBvcDeviceType(audioDeviceModel.HeadsetVcDeviceType))
                RemoveRecommendedBvcDevice(audioDeviceModel);
            else
                RemoveUnrecognizedBvcDevice(audioDeviceModel);
        }

        /// <summary>
        /// Example: AdminAllowed gives true and Undefined gives false, so an Undefined device is
        /// filed as unrecognized.
        /// </summary>
        private bool IsRecommendedBvcDeviceType(HeadsetVcDeviceType headsetVcDeviceType)
        {
            return (headsetVcDeviceType == HeadsetVcDeviceType.SystemAllowed ||
                    headsetVcDeviceType == HeadsetVcDeviceType.AdminAllowed);
        }

        private bool IsBlockedBvcDeviceType(HeadsetVcDeviceType headsetVcDeviceType)
        {
            return (headsetVcDeviceType == HeadsetVcDeviceType.SystemBlocked ||
                    headsetVcDeviceType == HeadsetVcDeviceType.AdminBlocked);
        }

        /// <summary>
        /// Returns null unless the selection is a default wrapper whose ReferencedDeviceId matches
        /// a device in AllDevices.
        /// </summary>
        private DeviceViewModel GetReferencedDevice()
        {
            DeviceViewModel referenceDevice = null;

            if (SelectedDevice?.AudioDevice?.IsDefaultWrapper == true)
            {
                var deviceId = SelectedDevice.ReferencedDeviceId;

                referenceDevice = AllDevices.FirstOrDefault(f => f.Id == deviceId);
            }

            return referenceDevice;
        }

        /// <summary>
        /// Only the "IsHeadset" and DisplayName changes re-file the device. Its type may have
        /// changed, so it is removed from both lists before AddBvcDevice files it again. The re-add
        /// also puts it at the end of its list.
        /// </summary>
        private void HandleMicDevicePropertyChangedMessage(IAudioDeviceModel audioDevice, string propertyName)
        {
            if (propertyName == "IsHeadset" ||
                propertyName == nameof(IAudioDeviceModel.DisplayName))
            {
                RemoveRecommendedBvcDevice(audioDevice);
                RemoveUnrecognizedBvcDevice(audioDevice);
                // If AllDevices has no view model for this device, a new one is wrapped around the
                // model, and that new object is what gets listed.
                var deviceViewModel = FindDeviceViewModelById(audioDevice.Id);
                if (deviceViewModel == null)
                {
                    deviceViewModel = new DeviceViewModel(audioDevice);
                }
                AddBvcDevice(deviceViewModel);
            }
        }
        #endregion

        #region Overrode functions
        /// <summary>
        /// The base list is updated before the two lists, so the order matches AllDevices
        /// membership.
        /// </summary>
        protected override void AddItem(DeviceViewModel item)
        {
            base.AddItem(item);
            AddBvcDevice(item);
        }

        /// <summary>
        /// Removal uses the model, so the list entries are matched by device id rather than by
        /// object identity.
        /// </summary>
        protected override void RemoveItem(DeviceViewModel item)
        {
            base.RemoveItem(item);
            RemoveBvcDevice(item.AudioDevice);
        }

        /// <summary>
        /// Both lists are cleared directly here, unlike add and remove, which go through the
        /// dispatcher.
        /// </summary>
        protected override void ClearDevices()
        {
            base.ClearDevices();
            RecommendedBvcDevices.Clear();
            UnrecognizedBvcDevices.Clear();
        }

        #endregion
    }

}
