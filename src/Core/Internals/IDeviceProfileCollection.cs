/*
 * Declares an observable, enumerable set of device groups built from registered audio device
 * collections, with lookup of the group that holds a given device.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Brirelor.Models;

namespace Brirelor.Core.Internals
{
    public interface IDeviceProfileCollection : IEnumerable<DeviceGroup>, INotifyCollectionChanged
    {
        void RegisterDeviceCollection(IAudioDeviceCollection collection);
        void UnregisterDeviceCollection(IAudioDeviceCollection collection);
        DeviceGroup FindGroup(IAudioDevice device);
    }
}
