/*
 * Groups audio devices from every registered collection by container ID into DeviceGroup entries,
 * keeping only headset microphones, headset speakers and headphones. Change events from each
 * source collection are routed to add, remove or rebuild logic, which fills or clears one slot of
 * the matching group. A group is exposed only when all three slots are filled. Enumeration yields
 * just those groups, and CollectionChanged raises Add when an assignment leaves a group full and
 * Remove when a full group loses a member. Groups whose slots are all empty are dropped from the
 * map.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using static Shared.Interops.EndpointFormFactor;

namespace Brirelor.Core.Internals
{
    internal class DeviceProfileCollection : IDeviceProfileCollection
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Kept so that a Reset can rebuild every group from all registered sources.
        /// </summary>
        private readonly List<IAudioDeviceCollection> _deviceCollections;
        /// <summary>
        /// Keyed by container ID; it may hold partial groups, which callers never see through
        /// enumeration.
        /// </summary>
        private readonly Dictionary<Guid, DeviceGroup> _containerIdToDeviceGroup;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #region .ctors

        public DeviceProfileCollection()
        {
            _logger = LogWrapper.GetLogger("DeviceProfileCollection");
            _deviceCollections = new List<IAudioDeviceCollection>();
            _containerIdToDeviceGroup = new Dictionary<Guid, DeviceGroup>();
        }

        #endregion

        #region IDeviceProfileCollection Implementation

        /// <summary>
        /// Existing devices are grouped right away, so Add fires for every group the collection
        /// already completes.
        /// </summary>
        public void RegisterDeviceCollection(IAudioDeviceCollection collection)
        {
            _deviceCollections.Add(collection);
            collection.CollectionChanged += DeviceCollectionChanged;
            CollectDeviceGroup(collection);
        }

        /// <summary>
        /// Unsubscribing first means later events from this collection no longer reach the handler;
        /// each device removed from a full group still raises Remove.
        /// </summary>
        public void UnregisterDeviceCollection(IAudioDeviceCollection collection)
        {
            collection.CollectionChanged -= DeviceCollectionChanged;
            _deviceCollections.Remove(collection);

            foreach (var device in collection)
            {
                RemoveDevice(device);
            }
        }

        /// <summary>
        /// Unlike the private overload, a lookup miss returns null here instead of creating an
        /// empty group, and a null device also gives null.
        /// </summary>
        public DeviceGroup FindGroup(IAudioDevice device)
        {
            if (device == null || !_containerIdToDeviceGroup.ContainsKey(device.ContainerId)) return null;

            return _containerIdToDeviceGroup[device.ContainerId];
        }

        #endregion

        #region IEnumerable<DeviceGroup> Implementation

        /// <summary>
        /// Only full groups are yielded, so a container with just headphones and a headset speaker
        /// stays hidden.
        /// </summary>
        public IEnumerator<DeviceGroup> GetEnumerator()
        {
            return _containerIdToDeviceGroup.Values.Where(x => x.IsFull()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Only the first entry of NewItems or OldItems is handled, and Move and Replace actions
        /// are ignored.
        /// </summary>
        private void DeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    TryAddDevice((IAudioDevice)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveDevice((IAudioDevice)e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    CollectDeviceGroup();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clearing drops all groups without raising Remove; the rebuild then raises Add again for
        /// each group that becomes full.
        /// </summary>
        private void CollectDeviceGroup()
        {
            _containerIdToDeviceGroup.Clear();

            foreach (var collection in _deviceCollections)
            {
                CollectDeviceGroup(collection);
            }
        }

        private void CollectDeviceGroup(IAudioDeviceCollection collection)
        {
            foreach (var device in collection)
            {
                TryAddDevice(device);
            }
        }

        /// <summary>
        /// Devices of any other kind are ignored.
        /// </summary>
        private void TryAddDevice(IAudioDevice device)
        {
            if (device.Kind == AudioDeviceKind.Microphone)
            {
                TryAddMicrophone(device);
            }
            else if (device.Kind == AudioDeviceKind.Speaker)
            {
                TryAddSpeaker(device);
            }
        }

        private void RemoveDevice(IAudioDevice device)
        {
            if (device.Kind == AudioDeviceKind.Microphone)
            {
                RemoveMicrophone(device);
            }
            else if (device.Kind == AudioDeviceKind.Speaker)
            {
                RemoveSpeaker(device);
            }
        }

        private void TryAddMicrophone(IAudioDevice device)
        {
            // Only a headset-form microphone fills the capture slot; other microphones never join
            // a group.
            if (device.EndpointFormFactor != Headset)
            {
                return;
            }

            var group = FindGroup(device.ContainerId);
            group.CaptureHeadset = device;

            // Add fires whenever this assignment leaves the group full: for example, the headset
            // speaker and headphones are already present and the headset microphone then arrives.
            if (group.IsFull())
            {
                InvokeNewGroup(group);
            }
        }

        private void RemoveMicrophone(IAudioDevice device)
        {
            if (device.EndpointFormFactor != Headset)
            {
                return;
            }

            var group = FindGroup(device.ContainerId);

            // The full state must be read before the slot is cleared, because afterwards IsFull is
            // always false and Remove would never fire.
            var shouldInvokeRemove = group.IsFull();
            group.CaptureHeadset = null;
            if (shouldInvokeRemove)
            {
                InvokeRemoveGroup(group);
            }

            // Once no slot is filled the entry is dropped, so this path leaves no empty groups in
            // the map.
            if (group.IsEmpty())
            {
                _containerIdToDeviceGroup.Remove(device.ContainerId);
            }
        }

        private void TryAddSpeaker(IAudioDevice device)
        {
            var group = FindGroup(device.ContainerId);

            // Headphones and headset fill different slots; other form factors leave the group
            // unchanged.
            switch (device.EndpointFormFactor)
            {
                case Headphones:
                    group.Headphones = device;
                    break;
                case Headset:
                    group.RenderHeadset = device;
                    break;
                default:
                    break;
            }

            if (group.IsFull())
            {
                InvokeNewGroup(group);
            }
        }

        private void RemoveSpeaker(IAudioDevice device)
        {
            var group = FindGroup(device.ContainerId);
            // As for the microphone, Remove is raised only if the group was complete.
            var shouldInvokeRemove = group.IsFull();
            switch (device.EndpointFormFactor)
            {
                case Headphones:
                    group.Headphones = null;
                    break;
                case Headset:
                    group.RenderHeadset = null;
                    break;
                default:
                    // Returning here skips both the Remove event and the empty-group check for
                    // form factors that occupy no slot.
                    return;
            }

            if (shouldInvokeRemove)
            {
                InvokeRemoveGroup(group);
            }
            if (group.IsEmpty())
            {
                _containerIdToDeviceGroup.Remove(device.ContainerId);
            }
        }

        /// <summary>
        /// Creates an empty group on first use of a container ID, so the add and remove paths never
        /// receive null.
        /// </summary>
        private DeviceGroup FindGroup(Guid containerId)
        {
            if (!_containerIdToDeviceGroup.ContainsKey(containerId))
            {
                _containerIdToDeviceGroup.Add(containerId, new DeviceGroup());
            }

            return _containerIdToDeviceGroup[containerId];
        }

        private void InvokeNewGroup(DeviceGroup deviceGroup)
        {
            // Reads all three display names, so this must only be called on a full group.
            _logger.LogInfo("Detected Headphone Headset pair. " +
                deviceGroup.CaptureHeadset.DisplayName + ", " +
                deviceGroup.RenderHeadset.DisplayName + ", " +
                deviceGroup.Headphones.DisplayName);

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, deviceGroup));
        }

        private void InvokeRemoveGroup(DeviceGroup deviceGroup)
        {
            // Passes the group itself as the removed item; by this point one of its slots is
            // already null.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, deviceGroup));
        }
    }
}
