using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using Shared.Helpers;
using Shared.Interops;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The device controller of one kind. It lists the active endpoints of the kind (the app's
    /// virtual endpoint apart, as AlveLiaDevice) with the system-default entry, ranks them with
    /// AudioDeviceSelector and works on the best ranked one present: a new endpoint ranks first, a
    /// known one keeps its stored rank, and the user's pick is raised to the top (or, for the
    /// default entry, makes the working device follow the system default). The stream activity of
    /// the kind (Status) follows the sessions of the working device.
    /// All changes run on the dispatcher's thread.
    /// </summary>
    internal class BrirelorController : DisposableBase, IBrirelorController
    {
        /// <summary>
        /// The default that the Windows sound settings show.
        /// </summary>
        private const ERole DefaultRole = ERole.eConsole;

        private readonly ILogger _logger;
        private readonly AudioDeviceKind _kind;
        private readonly EDataFlow _dataFlow;
        private readonly AudioDeviceCollection _allDevices;
        private readonly AudioDeviceSelector _selector;

        private IAudioDevice _workingDevice;
        private AlveLiaDevice _alveLiaDevice;
        private string _alveLiaDeviceId;
        private Dispatcher _dispatcher;
        private IMMDeviceEnumerator _enumerator;
        private NotificationClient _notificationClient;
        private bool _disposed;

        public event EventHandler<IAudioDevice> WorkingDeviceChanged;

        /// <summary>
        /// Touches no endpoint; Start reads them.
        /// </summary>
        public BrirelorController(AudioDeviceKind kind, IKLiteDB liteDB)
        {
            _kind = kind;
            _dataFlow = EDataFlowExtention.toEDataFlow(kind);
            _logger = LogWrapper.GetLogger($"{nameof(BrirelorController)}{kind}");
            _allDevices = new AudioDeviceCollection(kind);
            _selector = new AudioDeviceSelector(kind, _logger, liteDB);
            Status = new BrirelorControlStatus();
        }

        #region IBrirelorController

        public IAudioDeviceCollection AllDevices => _allDevices;

        public IAudioDevice WorkingDevice => _workingDevice;

        /// <summary>
        /// Null while the virtual-device driver reports no endpoint of the kind.
        /// </summary>
        public IAlveLiaDevice AlveLiaDevice => _alveLiaDevice;

        /// <summary>
        /// The user's pick: a device is raised to the top rank, the default entry makes the working
        /// device follow the system default.
        /// </summary>
        public void ChangeSelectedDevice(string id)
        {
            if (!_allDevices.TryFind(id, out IAudioDevice device))
            {
                _logger.LogWarning($"ChangeSelectedDevice: no device {id}.");
                return;
            }

            _allDevices.DefaultDevice.Auto = device.TreatAsSystemDefault;
            if (!device.TreatAsSystemDefault)
            {
                _selector.SetDevicePriorityToHighest(_allDevices, device);
            }
            SetWorkingDevice(device);
        }

        public void StoreSelectedDeviceID(string id)
        {
            if (_allDevices.TryFind(id, out IAudioDevice device))
            {
                _selector.StoreDeviceAndActions(device, StoreDeviceProperties.Selected);
            }
        }

        #endregion

        internal BrirelorControlStatus Status { get; }

        /// <summary>
        /// Windows only, on the dispatcher's thread: lists the active endpoints of the kind and then
        /// follows the endpoint notifications.
        /// </summary>
        public void Start(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            ServiceContainer.Instance.Resolve<IBrirelorFDevice>().IsAudioDevicesExist(out string micId, out string spkId);
            _alveLiaDeviceId = _kind == AudioDeviceKind.Microphone ? micId : spkId;
            _enumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();

            var devices = new List<AudioDevice>();
            foreach (var endpoint in ActiveEndpoints())
            {
                if (endpoint.GetId() == _alveLiaDeviceId)
                {
                    _alveLiaDevice = new AlveLiaDevice(_kind, endpoint, _dispatcher);
                    continue;
                }
                var device = CreateDevice(endpoint);
                if (device != null)
                {
                    devices.Add(device);
                }
            }
            Load(devices, DefaultEndpointId());

            _notificationClient = new NotificationClient(this);
            _enumerator.RegisterEndpointNotificationCallback(_notificationClient);
        }

        /// <summary>
        /// Lists the devices, ranks them, sets the system default and chooses the working device.
        /// </summary>
        internal void Load(IEnumerable<AudioDevice> devices, string defaultDeviceId)
        {
            foreach (var device in devices)
            {
                _allDevices.Add(device);
            }
            _selector.SetConcurrentPriority(_allDevices);
            ChangeDefaultDevice(defaultDeviceId);
        }

        /// <summary>
        /// A device that appeared: ranked (a new one first), listed, and the working device chosen
        /// again.
        /// </summary>
        internal void AddDevice(AudioDevice device)
        {
            if (_allDevices.TryFind(device.Id, out _))
            {
                return;
            }

            _selector.CheckAndAssignPriority(_allDevices, device);
            _allDevices.Add(device);
            _logger.LogInfo($"Device added: {device.Id} ({device.DisplayName}), PreferenceIndex {device.PreferenceIndex}.");
            ChooseWorkingDevice();
        }

        /// <summary>
        /// A device that went away; the default entry goes with it until a new default is told.
        /// </summary>
        internal void RemoveDevice(string id)
        {
            if (!_allDevices.TryFind(id, out IAudioDevice device) || device.TreatAsSystemDefault)
            {
                return;
            }

            if (_allDevices.DefaultDevice.ReferencedDeviceId == id)
            {
                _allDevices.RemoveDefault(this);
            }
            _allDevices.Remove(device);
            _logger.LogInfo($"Device removed: {id} ({device.DisplayName}).");
            ChooseWorkingDevice();
            (device as IDisposable)?.Dispose();
        }

        /// <summary>
        /// A new system default: null takes the default entry off the list; an id that is not
        /// listed (the virtual endpoint) leaves the entry as it is.
        /// </summary>
        internal void ChangeDefaultDevice(string id)
        {
            if (id == null)
            {
                _allDevices.RemoveDefault(this);
            }
            else if (_allDevices.TryFind(id, out IAudioDevice device) && !device.TreatAsSystemDefault)
            {
                _allDevices.SetDefault(device);
                _selector.StoreDeviceAndActions(device, StoreDeviceProperties.SysDefault);
            }
            ChooseWorkingDevice();
        }

        private void ChooseWorkingDevice()
        {
            var defaultDevice = _allDevices.TryFind(_allDevices.DefaultDevice.Id, out IAudioDevice listed) ? listed : null;
            var device = _allDevices.DefaultDevice.Auto && defaultDevice != null
                ? defaultDevice
                : _selector.getFilteredFirstDevice(_allDevices) ?? defaultDevice;
            SetWorkingDevice(device);
        }

        private void SetWorkingDevice(IAudioDevice device)
        {
            if (device == _workingDevice)
            {
                return;
            }

            if (_workingDevice != null)
            {
                _workingDevice.SessionStateChanged -= WorkingDevice_SessionStateChanged;
            }
            _workingDevice = device;
            if (device != null)
            {
                device.SessionStateChanged += WorkingDevice_SessionStateChanged;
            }

            _logger.LogInfo($"Working device: {device?.Id} ({device?.DisplayName}).");
            Status.SetStreamActivity(device?.SessionCount > 0);
            WorkingDeviceChanged?.Invoke(this, device);
        }

        private void WorkingDevice_SessionStateChanged(object sender, Brirelor.Models.SessionStateChangedEventArgs e)
        {
            Status.SetStreamActivity(_workingDevice?.SessionCount > 0);
        }

        #region Endpoints

        private IEnumerable<IMMDevice> ActiveEndpoints()
        {
            var endpoints = _enumerator.EnumAudioEndpoints(_dataFlow, DeviceState.DEVICE_STATE_ACTIVE);
            var count = endpoints.GetCount();
            for (uint i = 0; i < count; i++)
            {
                yield return endpoints.Item(i);
            }
        }

        private AudioDevice CreateDevice(IMMDevice endpoint)
        {
            try
            {
                return new AudioDevice(_kind, endpoint, _dispatcher);
            }
            catch (Exception ex)
            {
                ex.SendWarning("Unable to read an audio endpoint", _logger);
                return null;
            }
        }

        /// <summary>
        /// Null when the kind has no default (Windows then has no endpoint of the kind).
        /// </summary>
        private string DefaultEndpointId()
        {
            try
            {
                return _enumerator.GetDefaultAudioEndpoint(_dataFlow, DefaultRole).GetId();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "No default endpoint.");
                return null;
            }
        }

        /// <summary>
        /// Brings the list in line with the active endpoints.
        /// </summary>
        private void Sync()
        {
            var present = new Dictionary<string, IMMDevice>();
            foreach (var endpoint in ActiveEndpoints())
            {
                present[endpoint.GetId()] = endpoint;
            }

            foreach (var gone in _allDevices.OfType<AudioDevice>().Where(d => !present.ContainsKey(d.Id)).ToList())
            {
                RemoveDevice(gone.Id);
            }
            foreach (var endpoint in present)
            {
                if (endpoint.Key != _alveLiaDeviceId && !_allDevices.TryFind(endpoint.Key, out _))
                {
                    var device = CreateDevice(endpoint.Value);
                    if (device != null)
                    {
                        AddDevice(device);
                    }
                }
            }
        }

        private void OnPropertyValueChanged(string id)
        {
            if (_allDevices.TryFind(id, out IAudioDevice device) && device is AudioDevice audioDevice)
            {
                audioDevice.ReadProperties();
            }
        }

        /// <summary>
        /// Receives the endpoint notifications on a system thread and hands them to the controller
        /// on its dispatcher.
        /// </summary>
        private class NotificationClient : IMMNotificationClient
        {
            private readonly BrirelorController _controller;

            public NotificationClient(BrirelorController controller)
            {
                _controller = controller;
            }

            public void OnDeviceStateChanged(string pwstrDeviceId, DeviceState dwNewState) => Post(_controller.Sync);

            public void OnDeviceAdded(string pwstrDeviceId) => Post(_controller.Sync);

            public void OnDeviceRemoved(string pwstrDeviceId) => Post(_controller.Sync);

            public void OnDefaultDeviceChanged(EDataFlow flow, ERole role, string pwstrDefaultDeviceId)
            {
                if (flow == _controller._dataFlow && role == DefaultRole)
                {
                    Post(() => _controller.ChangeDefaultDevice(pwstrDefaultDeviceId));
                }
            }

            public void OnPropertyValueChanged(string pwstrDeviceId, PROPERTYKEY key) => Post(() => _controller.OnPropertyValueChanged(pwstrDeviceId));

            private void Post(Action action)
            {
                _controller._dispatcher.InvokeAsync(() =>
                {
                    if (_controller._disposed)
                    {
                        return;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        ex.SendWarning("Endpoint notification", _controller._logger);
                    }
                });
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing)
            {
                if (_notificationClient != null)
                {
                    _enumerator.UnregisterEndpointNotificationCallback(_notificationClient);
                    _notificationClient = null;
                }
                if (_workingDevice != null)
                {
                    _workingDevice.SessionStateChanged -= WorkingDevice_SessionStateChanged;
                    _workingDevice = null;
                }
                foreach (var device in _allDevices.OfType<IDisposable>())
                {
                    device.Dispose();
                }
                _alveLiaDevice?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
