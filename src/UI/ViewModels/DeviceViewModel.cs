/*
 * Wraps one audio device model for binding. Most properties pass straight through to the model,
 * and IsSelected writes back to it only on a change. The constructor subscribes to the model's
 * PropertyChanged and re-raises three of its property names. DeattachHandlers drops that
 * subscription; it is called by the finalizer and by the owning list when the entry is removed or
 * cleared.
 */
using Brirelor.UI.Models;
using Shared.Interops;

namespace Brirelor.UI.ViewModels
{
    public class DeviceViewModel : BindableBase
    {
        private readonly IAudioDeviceModel _device;
        public IAudioDeviceModel AudioDevice { get { return _device; } }

        public bool IsHeadset => AudioDevice.IsHeadset;

        public string DisplayName => _device.DisplayName;
        public string InterfaceName => _device.InterfaceName;
        public string RawDisplayName => _device.RawDisplayName;
        public WaveFormatExtensible DefaultWaveFormat => _device.DefaultWaveFormat;

        public bool IsSelected
        {
            get => _device.IsSelected;
            set
            {
                // Writes to the model only when the value differs, so setting the current value
                // again never reaches the model.
                if (value != _device.IsSelected)
                {
                    _device.IsSelected = value;
                }
            }
        }

        public string Id => _device.Id;
        public string ReferencedDeviceId => _device.ReferencedDeviceId;

        /// <summary>
        /// device must not be null, because AttachHandlers subscribes to its event straight away.
        /// </summary>
        public DeviceViewModel(IAudioDeviceModel device)
        {
            _device = device;

            AttachHandlers();
        }

        ~DeviceViewModel()
        {
            DeattachHandlers();
        }

        public void DeattachHandlers()
        {
            if(_device != null)
            {
                _device.PropertyChanged -= DevicePropertyChanged;
            }
        }

        private void AttachHandlers()
        {
            _device.PropertyChanged += DevicePropertyChanged;
        }

        /// <summary>
        /// Only DisplayName, DefaultWaveFormat and IsHeadset are re-raised, under the same names.
        /// Any other model change, including IsSelected, produces no notification from this view
        /// model.
        /// </summary>
        private void DevicePropertyChanged(object sender, string propertyName)
        {
            if (propertyName == "DisplayName")
                RaisePropertyChanged("DisplayName");
            else if (propertyName == "DefaultWaveFormat")
                RaisePropertyChanged("DefaultWaveFormat");
            else if (propertyName == "IsHeadset")
                RaisePropertyChanged("IsHeadset");
        }
    }
}
