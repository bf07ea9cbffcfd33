/*
 * Wraps an audio device for the UI. It keeps display names on one line and relays changes from the
 * device as its own PropertyChanged and SessionStateChanged events, and as messages on the data
 * model hub. For microphones it also subscribes to the headset list manager and caches the
 * device's headset VC type, refreshing it when the lists, the device's type, its wave format or
 * its referenced device change. Dispose removes the subscriptions made by the constructor.
 */
using System;
using Brirelor.AppHelper;
using Brirelor.Models;
using Shared.Helpers;
using Shared.Interops;

namespace Brirelor.UI.Models
{
    public class AudioDeviceModel : DisposableBase, IAudioDeviceModel
    {
        private readonly IAssertHelper _assertHelper;

        private readonly IAudioDevice _device;
        private readonly IHeadsetListManager _headsetListManager;

        private string _displayName;
        private string _rawDisplayName;

        /// <summary>
        /// Holds no value until the first read of HeadsetVcDeviceType or the first refresh event,
        /// whichever comes first.
        /// </summary>
        private HeadsetVcDeviceType? _headsetVcDeviceTypeCache;

        private bool _disposed;

        public event EventHandler<string> PropertyChanged;
        public event EventHandler<SessionStateChangedEventArgs> SessionStateChanged;

        public AudioDeviceModel(IAudioDevice audioDevice)
        {
            _device = audioDevice;

            // Newlines become spaces so names fit a single line. The raw name may be null and
            // stays null.
            _displayName = audioDevice.DisplayName.Replace('\n', ' ');
            _rawDisplayName = audioDevice.RawDisplayName?.Replace('\n', ' ');

            // Only microphones resolve the headset list manager. For speakers it stays null, which
            // is why every headset member checks Kind first.
            if (Kind == AudioDeviceKind.Microphone)
            {
                _headsetListManager = DryIoc.Resolver.Resolve<IHeadsetListManager>(Services.ServiceContainer.Instance);
                _headsetListManager.ListsChanged += HandleHeadsetVcListsChanged;
                _headsetListManager.DeviceHvcTypeChanged += HandleDeviceHvcTypeChanged;
            }

            // Marks the model as wrapping a system default device. This flag gates the
            // ReferencedDeviceId branch of Device_PropertyChanged.
            if ((_device?.TreatAsSystemDefault ?? false) && audioDevice is IAudioDefaultDevice wrapper)
            {
                IsDefaultWrapper = true;
                _device = wrapper;
            }

            _device.PropertyChanged += Device_PropertyChanged;

            _assertHelper = DryIoc.Resolver.Resolve<IAssertHelper>(Services.ServiceContainer.Instance);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing. Handlers are detached only on an explicit dispose, and
            // the Kind check mirrors the subscriptions made in the constructor.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (disposing)
            {
                _device.PropertyChanged -= Device_PropertyChanged;

                if (Kind == AudioDeviceKind.Microphone)
                {
                    _headsetListManager.ListsChanged -= HandleHeadsetVcListsChanged;
                    _headsetListManager.DeviceHvcTypeChanged -= HandleDeviceHvcTypeChanged;
                }
            }

            base.Dispose(disposing);
        }

        public AudioDeviceKind Kind => _device.Kind;
        public string Id => _device.Id;
        /// <summary>
        /// This is null unless the wrapped device is an IAudioDefaultDevice.
        /// </summary>
        public string ReferencedDeviceId => (_device as IAudioDefaultDevice)?.ReferencedDeviceId;
        public string DisplayName => _displayName;
        public string RawDisplayName => _rawDisplayName;
        public string InterfaceName => _device.InterfaceName;
        public bool TreatAsSystemDefault => _device.TreatAsSystemDefault;
        public WaveFormatExtensible DefaultWaveFormat => _device.DefaultWaveFormat;
        public bool IsSelected { get; set; }
        /// <summary>
        /// For speakers this asserts and returns Undefined. For microphones it returns the cached
        /// type and fills the cache on the first read.
        /// </summary>
        public HeadsetVcDeviceType HeadsetVcDeviceType
        {
            get
            {
                if (Kind != AudioDeviceKind.Microphone)
                {
                    _assertHelper.Assert(false, "GetHeadsetVcDeviceType called for speaker device.");
                    return HeadsetVcDeviceType.Undefined;
                }

                if (!_headsetVcDeviceTypeCache.HasValue)
                {
                    // Filling the cache also raises IsHeadset, so a first read sends a
                    // PropertyChanged event and a mic message.
                    UpdateHeadsetVcDeviceTypeCache();
                }

                return _headsetVcDeviceTypeCache.Value;
            }
        }
        /// <summary>
        /// Only the three allowed types count as a headset and only the two blocked types count as
        /// blocked. Any other type, such as Undefined, is neither.
        /// </summary>
        public bool IsHeadset => DeviceSupportsHeadsetVc();
        public bool IsBlocked => DeviceBlocked();
        public IAudioDevice AudioDevice => _device;
        public bool IsDefaultWrapper { get; private set; }
        public int PreferenceIndex => _device.PreferenceIndex;

        /// <summary>
        /// Each call adds one more subscription, so calling it twice relays every event twice until
        /// it is unregistered as many times.
        /// </summary>
        public void RegisterSessionStateChanged()
        {
            _device.SessionStateChanged += Device_SessionStateChanged;
        }

        public void UnregisterSessionStateChanged()
        {
            _device.SessionStateChanged -= Device_SessionStateChanged;
        }

        /// <summary>
        /// Handles device notifications and the synthetic IsHeadset notification raised by cache
        /// refreshes. Each branch re-raises the property name and, for microphones or speakers,
        /// posts a message carrying the current selection state.
        /// </summary>
        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DisplayName))
            {
                _displayName = _device.DisplayName.Replace('\n', ' ');
                _rawDisplayName = _device.RawDisplayName?.Replace('\n', ' ');
                PropertyChanged?.Invoke(this, e.PropertyName);

                if (Kind == AudioDeviceKind.Microphone)
                {
                    DataModelFactory.MessageHub.Send(new MicDevicePropertyChangedMessage(this, IsSelected, e.PropertyName));
                }
                else if (Kind == AudioDeviceKind.Speaker)
                {
                    DataModelFactory.MessageHub.Send(new SpeakerDevicePropertyChangedMessage(this, IsSelected, e.PropertyName));
                }
            }
            else if (e.PropertyName == nameof(DefaultWaveFormat))
            {
                PropertyChanged?.Invoke(this, e.PropertyName);

                if (Kind == AudioDeviceKind.Microphone)
                {
                    UpdateHeadsetVcDeviceTypeCache();
                    DataModelFactory.MessageHub.Send(new MicDevicePropertyChangedMessage(this, IsSelected, e.PropertyName));
                }
                else if (Kind == AudioDeviceKind.Speaker)
                {
                    DataModelFactory.MessageHub.Send(new SpeakerDevicePropertyChangedMessage(this, IsSelected, e.PropertyName));
                }
            }
            else if (e.PropertyName == nameof(IsHeadset))
            {
                // Only microphones have a headset type, so the IsHeadset change is dropped for
                // speakers.
                if (Kind == AudioDeviceKind.Microphone)
                {
                    PropertyChanged?.Invoke(this, e.PropertyName);
                    DataModelFactory.MessageHub.Send(new MicDevicePropertyChangedMessage(this, IsSelected, e.PropertyName));
                }
            }
            else if (IsDefaultWrapper && (_device?.TreatAsSystemDefault ?? false) && _device is IAudioDefaultDevice && e.PropertyName == nameof(ReferencedDeviceId) && Kind == AudioDeviceKind.Microphone)
            {
                UpdateHeadsetVcDeviceTypeCache();
            }
        }

        private bool DeviceSupportsHeadsetVc()
        {
            if (Kind == AudioDeviceKind.Speaker)
            {
                _assertHelper.Assert(false, "DeviceSupportsHeadsetVc called for speaker device.");
                return false;
            }

            HeadsetVcDeviceType handlingType = HeadsetVcDeviceType; // We're using Undefined type for speaker devices

            return handlingType == HeadsetVcDeviceType.LocalAllowed ||
                handlingType == HeadsetVcDeviceType.AdminAllowed ||
                handlingType == HeadsetVcDeviceType.SystemAllowed;
        }

        private bool DeviceBlocked()
        {
            if (Kind == AudioDeviceKind.Speaker)
            {
                _assertHelper.Assert(false, "DeviceBlocked called for speaker device.");
                return false;
            }

            HeadsetVcDeviceType handlingType = HeadsetVcDeviceType;

            return handlingType == HeadsetVcDeviceType.SystemBlocked ||
                handlingType == HeadsetVcDeviceType.AdminBlocked;
        }
        private void UpdateHeadsetVcDeviceTypeCache()
        {
            // The lookup is keyed by interface name and sample rate. Afterwards IsHeadset is
            // announced on every refresh, whether or not the type actually changed.
            _headsetVcDeviceTypeCache = _headsetListManager.GetHeadsetVcDeviceType(
                _device.InterfaceName,
                _device.DefaultWaveFormat.nSamplesPerSec);

            Device_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsHeadset)));
        }

        private void HandleHeadsetVcListsChanged(object sender, EventArgs e)
        {
            UpdateHeadsetVcDeviceTypeCache();
        }

        private void HandleDeviceHvcTypeChanged(object sender, string deviceInterfaceName)
        {
            // Only a change named for this device's interface triggers a refresh.
            if (deviceInterfaceName == InterfaceName)
            {
                UpdateHeadsetVcDeviceTypeCache();
            }
        }

        private void Device_SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            // The event is re-raised with this model as the sender instead of the device.
            SessionStateChanged?.Invoke(this, e);
        }

    }
}
