using System;

namespace Brirelor.Models
{
    /// <summary>
    /// The device controller of one kind: its devices, the device in use and the virtual device
    /// of that kind.
    /// </summary>
    public interface IBrirelorController
    {
        IAudioDeviceCollection AllDevices { get; }

        IAudioDevice WorkingDevice { get; }

        IAlveLiaDevice AlveLiaDevice { get; }

        event EventHandler<IAudioDevice> WorkingDeviceChanged;

        void ChangeSelectedDevice(string id);

        void StoreSelectedDeviceID(string id);
    }
}
