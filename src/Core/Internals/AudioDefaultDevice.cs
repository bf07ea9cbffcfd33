using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Shared.Interops;
using System;
using System.ComponentModel;
using System.Text;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The "system default" entry of a device list: it stands for the endpoint that Windows uses as
    /// the default of its kind (the referenced device) and shows it as "Default - &lt;name&gt;". Its
    /// properties and sessions are those of the referenced device.
    /// </summary>
    public class AudioDefaultDevice : IAudioDefaultDevice
    {
        private const string DefaultName = "Default";

        private readonly ILogger _logger;
        private IAudioDevice _referencedDevice;
        private EventHandler<Brirelor.Models.SessionStateChangedEventArgs> _sessionStateChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public AudioDefaultDevice(AudioDeviceKind kind)
        {
            _logger = LogWrapper.GetLogger(nameof(AudioDefaultDevice));
            Kind = kind;
            DisplayName = DefaultName;
        }

        /// <summary>
        /// True while the user's pick is this entry: the working device then follows the system
        /// default.
        /// </summary>
        public bool Auto { get; set; }

        public string ReferencedDeviceId => _referencedDevice?.Id;

        /// <summary>
        /// Points this entry at selDev, the new system default. The entry itself or null changes
        /// nothing. Raises DisplayName, ReferencedDeviceId and DefaultWaveFormat when they change.
        /// </summary>
        public void TryToChangeDisplayName(IAudioDevice selDev)
        {
            if (selDev == null || selDev.TreatAsSystemDefault || selDev == _referencedDevice)
            {
                return;
            }

            var oldWaveFormat = DefaultWaveFormat;
            var hasListeners = _sessionStateChanged != null;
            if (_referencedDevice != null)
            {
                _referencedDevice.PropertyChanged -= ReferencedDevice_PropertyChanged;
                if (hasListeners)
                {
                    _referencedDevice.SessionStateChanged -= ReferencedDevice_SessionStateChanged;
                }
            }

            _referencedDevice = selDev;
            _referencedDevice.PropertyChanged += ReferencedDevice_PropertyChanged;
            if (hasListeners)
            {
                _referencedDevice.SessionStateChanged += ReferencedDevice_SessionStateChanged;
            }

            _logger.LogInfo($"{Kind} default device: {selDev.Id} ({selDev.DisplayName})");
            RaisePropertyChanged(nameof(ReferencedDeviceId));
            UpdateDisplayName();
            if (!oldWaveFormat.Equals(DefaultWaveFormat))
            {
                RaisePropertyChanged(nameof(DefaultWaveFormat));
            }
        }

        /// <summary>
        /// Lets the referenced device go (the entry leaves the list): the entry shows "Default" until
        /// it is pointed at a device again.
        /// </summary>
        internal void Detach()
        {
            if (_referencedDevice == null)
            {
                return;
            }

            _referencedDevice.PropertyChanged -= ReferencedDevice_PropertyChanged;
            if (_sessionStateChanged != null)
            {
                _referencedDevice.SessionStateChanged -= ReferencedDevice_SessionStateChanged;
            }
            _referencedDevice = null;
            DisplayName = DefaultName;
        }

        #region IAudioDevice

        public string Id => $"{Kind}{DefaultName}";

        public string DisplayName { get; private set; }

        /// <summary>
        /// Same as DisplayName; it starts with "Default", which the device recorders read as the
        /// system default.
        /// </summary>
        public string RawDisplayName => DisplayName;

        public string InterfaceName => _referencedDevice?.InterfaceName ?? string.Empty;

        public string EnumeratorName => _referencedDevice?.EnumeratorName ?? string.Empty;

        public string DeviceDescription => _referencedDevice?.DeviceDescription ?? string.Empty;

        public Guid ContainerId => _referencedDevice?.ContainerId ?? Guid.Empty;

        public EndpointFormFactor EndpointFormFactor => _referencedDevice?.EndpointFormFactor ?? EndpointFormFactor.UnknownFormFactor;

        public AudioDeviceKind Kind { get; }

        public WaveFormatExtensible DefaultWaveFormat => _referencedDevice?.DefaultWaveFormat ?? default;

        /// <summary>
        /// Listed first.
        /// </summary>
        public int PreferenceIndex => int.MaxValue;

        public int SessionCount => _referencedDevice?.SessionCount ?? 0;

        public bool TreatAsSystemDefault => true;

        /// <summary>
        /// The session changes of the referenced device, listened to while this has listeners.
        /// </summary>
        public event EventHandler<Brirelor.Models.SessionStateChangedEventArgs> SessionStateChanged
        {
            add
            {
                var first = _sessionStateChanged == null;
                _sessionStateChanged += value;
                if (first && _referencedDevice != null)
                {
                    _referencedDevice.SessionStateChanged += ReferencedDevice_SessionStateChanged;
                }
            }
            remove
            {
                var had = _sessionStateChanged != null;
                _sessionStateChanged -= value;
                if (had && _sessionStateChanged == null && _referencedDevice != null)
                {
                    _referencedDevice.SessionStateChanged -= ReferencedDevice_SessionStateChanged;
                }
            }
        }

        #endregion

        public string InstanceName => $"{Kind} {DisplayName}";

        public void DumpDiagnosticInfo(StringBuilder sb, int indent)
        {
            sb.Append(' ', indent).AppendLine($"{Id},\t{DisplayName},\tReferenced: {ReferencedDeviceId},\tAuto: {Auto}");
        }

        private void UpdateDisplayName()
        {
            var displayName = DefaultDeviceItem.ChangeDisplayNameFn(true, _referencedDevice.DisplayName);
            if (displayName != DisplayName)
            {
                DisplayName = displayName;
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        private void ReferencedDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DisplayName))
            {
                UpdateDisplayName();
            }
            else if (e.PropertyName == nameof(DefaultWaveFormat))
            {
                RaisePropertyChanged(nameof(DefaultWaveFormat));
            }
        }

        private void ReferencedDevice_SessionStateChanged(object sender, Brirelor.Models.SessionStateChangedEventArgs e)
        {
            _sessionStateChanged?.Invoke(this, e);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
