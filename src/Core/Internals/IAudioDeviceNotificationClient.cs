/*
 * Declares a receiver of audio endpoint notifications for one device kind: state changes,
 * additions, removals, default-device changes per role and property changes, in the shape of the
 * IMMNotificationClient callbacks.
 */
using Brirelor.Models;
using Shared.Interops;
using Shared.Interops.IMMDeviceAPI;

namespace Brirelor.Core.Internals
{
    internal interface IAudioDeviceNotificationClient
    {
        AudioDeviceKind Kind { get; }
        void OnDeviceStateChanged(string deviceID, DeviceState dwNewState);
        void OnDeviceAdded(IMMDevice device);
        void OnDeviceRemoved(string pwstrDeviceId);
        HRESULT OnDefaultDeviceChanged(ERole role, string pwstrDefaultDeviceId);
        void OnPropertyValueChanged(IMMDevice device, PROPERTYKEY key);
    }
}
