using Brirelor.Models;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The devices of one kind: the endpoints and, while the kind has a system default, the
    /// AudioDefaultDevice entry that stands for it. Enumeration reads a snapshot, so the list may
    /// change meanwhile. CollectionChanged is raised for each Add and Remove with the one device.
    /// </summary>
    internal class AudioDeviceCollection : IAudioDeviceCollection
    {
        private readonly object _sync = new object();
        private readonly List<IAudioDevice> _devices = new List<IAudioDevice>();
        private readonly AudioDefaultDevice _defaultDevice;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public AudioDeviceCollection(AudioDeviceKind kind)
        {
            _defaultDevice = new AudioDefaultDevice(kind);
        }

        /// <summary>
        /// The system-default entry, listed or not.
        /// </summary>
        internal AudioDefaultDevice DefaultDevice => _defaultDevice;

        public bool IsEmpty
        {
            get
            {
                lock (_sync)
                {
                    return _devices.Count == 0;
                }
            }
        }

        public bool TryFind(string deviceId, out IAudioDevice found)
        {
            lock (_sync)
            {
                found = _devices.FirstOrDefault(d => d.Id == deviceId);
            }
            return found != null;
        }

        /// <summary>
        /// Points the default entry at the device and lists the entry if it is not listed yet.
        /// </summary>
        public void SetDefault(IAudioDevice device)
        {
            _defaultDevice.TryToChangeDisplayName(device);
            Add(_defaultDevice);
        }

        /// <summary>
        /// Takes the default entry off the list (the kind has no system default).
        /// </summary>
        public void RemoveDefault(object sender)
        {
            if (Remove(_defaultDevice))
            {
                _defaultDevice.Detach();
            }
        }

        /// <summary>
        /// False if the device is listed already.
        /// </summary>
        internal bool Add(IAudioDevice device)
        {
            lock (_sync)
            {
                if (_devices.Contains(device))
                {
                    return false;
                }
                _devices.Add(device);
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, device));
            return true;
        }

        /// <summary>
        /// False if the device is not listed.
        /// </summary>
        internal bool Remove(IAudioDevice device)
        {
            lock (_sync)
            {
                if (!_devices.Remove(device))
                {
                    return false;
                }
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, device));
            return true;
        }

        public IEnumerator<IAudioDevice> GetEnumerator()
        {
            lock (_sync)
            {
                return _devices.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
