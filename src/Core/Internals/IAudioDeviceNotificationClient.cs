using Brirelor.Models;
using Shared.Interops;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// Device notifications for one device kind. Only OnDefaultDeviceChanged returns an HRESULT.
    /// </summary>
    internal interface IAudioDeviceNotificationClient
    {
        AudioDeviceKind Kind { get; }
        void OnDeviceStateChanged(string deviceID, DeviceState dwNewState);
        void OnDeviceAdded(IMMDeviceAPI.IMMDevice device);
        void OnDeviceRemoved(string pwstrDeviceId);
        HRESULT OnDefaultDeviceChanged(ERole role, string pwstrDefaultDeviceId);
        void OnPropertyValueChanged(IMMDeviceAPI.IMMDevice device, PROPERTYKEY key);
    }
}
