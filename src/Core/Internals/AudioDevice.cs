using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using Shared.Helpers;
using Shared.Interops;
using Shared.Interops.Extensions;
using Shared.Interops.IMMDeviceAPI;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Threading;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// One Core Audio endpoint of one kind. Its properties are read from the endpoint's property
    /// store; its audio sessions are tracked while anyone listens to SessionStateChanged, and their
    /// changes are passed on as <see cref="Brirelor.Models.SessionStateChangedEventArgs"/>.
    /// </summary>
    public class AudioDevice : DisposableBase, IAudioDevice, INotifyPropertyChanged, IDiagnosticsBase
    {
        /// <summary>
        /// The container id Windows gives to every endpoint built into the computer.
        /// </summary>
        public static readonly Guid RootContainerGUID = new Guid("00000000-0000-0000-FFFF-FFFFFFFFFFFF");

        protected ILogger _logger;

        private readonly IMMDevice _device;
        private readonly Dispatcher _dispatcher;
        private IBrirelorFDevice _brirelorFDevice;
        private AudioSessionCollection _sessions;
        private EventHandler<Brirelor.Models.SessionStateChangedEventArgs> _sessionStateChanged;
        private bool _disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the endpoint's properties. Session changes are raised on the dispatcher's thread.
        /// </summary>
        public AudioDevice(AudioDeviceKind kind, IMMDevice device, Dispatcher dispatcher) : this(kind)
        {
            _device = device;
            _dispatcher = dispatcher;
            Id = device.GetId();
            ReadProperties();
        }

        /// <summary>
        /// A device without an endpoint: the subclass sets the properties; no session is tracked.
        /// </summary>
        protected AudioDevice(AudioDeviceKind kind)
        {
            _logger = LogWrapper.GetLogger(GetType().Name);
            Kind = kind;
        }

        #region IAudioDevice

        public string Id { get; protected set; }

        public string DisplayName { get; protected set; } = string.Empty;

        public string RawDisplayName { get; protected set; } = string.Empty;

        public string InterfaceName { get; protected set; } = string.Empty;

        public string EnumeratorName { get; protected set; } = string.Empty;

        public string DeviceDescription { get; protected set; } = string.Empty;

        public Guid ContainerId { get; protected set; }

        public EndpointFormFactor EndpointFormFactor { get; protected set; }

        public AudioDeviceKind Kind { get; }

        public WaveFormatExtensible DefaultWaveFormat { get; protected set; }

        /// <summary>
        /// Set by the device ranking (AudioDeviceSelector).
        /// </summary>
        public int PreferenceIndex { get; private set; }

        /// <summary>
        /// Active sessions; 0 while the sessions are not tracked.
        /// </summary>
        public int SessionCount => _sessions?.Count ?? 0;

        public bool TreatAsSystemDefault => false;

        /// <summary>
        /// The first listener starts tracking the endpoint's sessions, the last one stops it.
        /// </summary>
        public event EventHandler<Brirelor.Models.SessionStateChangedEventArgs> SessionStateChanged
        {
            add
            {
                var first = _sessionStateChanged == null;
                _sessionStateChanged += value;
                if (first && _sessionStateChanged != null && _device != null)
                {
                    TrackSessions();
                }
            }
            remove
            {
                _sessionStateChanged -= value;
                if (_sessionStateChanged == null)
                {
                    StopTrackingSessions();
                }
            }
        }

        #endregion

        /// <summary>
        /// The virtual-device driver (AlveLiaDevice sets its presence through it).
        /// </summary>
        public IBrirelorFDevice BrirelorFDevice => _brirelorFDevice ??= ServiceContainer.Instance.Resolve<IBrirelorFDevice>();

        public string InstanceName => $"{Kind} {DisplayName}";

        internal void SetPreferredIndex(int index)
        {
            PreferenceIndex = index;
        }

        /// <summary>
        /// Reads the endpoint's properties again; a change of DisplayName or DefaultWaveFormat is
        /// raised on PropertyChanged.
        /// </summary>
        internal void ReadProperties()
        {
            IPropertyStore store = _device.OpenPropertyStore(STGM.STGM_READ);
            var displayName = store.GetValue<string>(PropertyKeys.PKEY_Device_FriendlyName) ?? string.Empty;
            var waveFormat = store.GetValue<WaveFormatExtensible>(PropertyKeys.PKEY_AudioEngine_DeviceFormat);
            InterfaceName = store.GetValue<string>(PropertyKeys.PKEY_DeviceInterface_FriendlyName) ?? string.Empty;
            EnumeratorName = store.GetValue<string>(PropertyKeys.PKEY_Device_EnumeratorName) ?? string.Empty;
            DeviceDescription = store.GetValue<string>(PropertyKeys.PKEY_Device_DeviceDesc) ?? string.Empty;
            ContainerId = store.GetValue<Guid>(PropertyKeys.PKEY_Device_ContainerId);
            EndpointFormFactor = (EndpointFormFactor)store.GetValue<uint>(PropertyKeys.PKEY_AudioEndpoint_FormFactor);

            RawDisplayName = displayName;
            if (displayName != DisplayName)
            {
                DisplayName = displayName;
                RaisePropertyChanged(nameof(DisplayName));
            }
            if (!waveFormat.Equals(DefaultWaveFormat))
            {
                DefaultWaveFormat = waveFormat;
                RaisePropertyChanged(nameof(DefaultWaveFormat));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void DumpDiagnosticInfo(StringBuilder sb, int indent)
        {
            sb.Append(' ', indent).AppendLine($"{Id},\t{DisplayName},\t{InterfaceName},\t{EnumeratorName},\t{EndpointFormFactor},\t" +
                $"{DefaultWaveFormat.nSamplesPerSec},\t{ContainerId},\tPreferenceIndex: {PreferenceIndex},\tSessions: {SessionCount}");
        }

        #region Sessions

        private void TrackSessions()
        {
            try
            {
                _sessions = new AudioSessionCollection(_device, _dispatcher, _logger);
                _sessions.SessionStateChanged += Sessions_SessionStateChanged;
                _sessions.AudioSessionCollectionInvalidated += Sessions_Invalidated;
            }
            catch (Exception ex)
            {
                _sessions = null;
                ex.SendWarning($"Unable to track the audio sessions of {DisplayName}", _logger);
            }
        }

        private void StopTrackingSessions()
        {
            if (_sessions == null)
            {
                return;
            }

            _sessions.SessionStateChanged -= Sessions_SessionStateChanged;
            _sessions.AudioSessionCollectionInvalidated -= Sessions_Invalidated;
            _sessions.Dispose();
            _sessions = null;
        }

        private void Sessions_SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            _sessionStateChanged?.Invoke(this, new Brirelor.Models.SessionStateChangedEventArgs
            {
                SessionState = e.SessionState,
                Disconnected = e.Disconnected,
                AppInfo = e.AppInfo
            });
        }

        /// <summary>
        /// The collection has disposed itself: a new one is built while there are listeners.
        /// </summary>
        private void Sessions_Invalidated(object sender, EventArgs e)
        {
            _logger.LogWarning($"The audio sessions of {DisplayName} were invalidated; collecting them again.");
            StopTrackingSessions();
            if (_sessionStateChanged != null && !_disposed)
            {
                TrackSessions();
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
                _sessionStateChanged = null;
                StopTrackingSessions();
            }

            base.Dispose(disposing);
        }
    }
}
