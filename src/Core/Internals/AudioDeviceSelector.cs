namespace Brirelor.Core.Internals
{
    using LiteDB;
    using Brirelor.Common.Abstractions;
    using Brirelor.AppHelper;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System;
    using Shared.Interops;
    using Brirelor.Models;
    using System.Collections.Generic;
    using System.Text;

    internal class AudioDeviceSelector
    {
        private ILogger _logger;
        private AudioDeviceKind _kind;
        private ILiteCollection<StoredDeviceInfo> _storedDevices;
        public readonly bool WasEmptyStoredDevices;

        public AudioDeviceSelector(AudioDeviceKind kind, ILogger logger, IKLiteDB kLiteDB)
        {
            _logger = logger;
            _kind = kind;
            // One collection per device kind keeps microphones and speakers ranked separately.
            _storedDevices = kLiteDB.GetCollection<StoredDeviceInfo>($"{_kind}Devices");
            // Recorded once at construction, so it still reflects the store's state after later
            // inserts.
            WasEmptyStoredDevices = _storedDevices.Count() == 0;
        }

        internal IAudioDevice getFilteredFirstDevice(IAudioDeviceCollection existingDevices, StoreDeviceProperties byAction = StoreDeviceProperties.SelectionPriority)
        {
            IAudioDevice result = null;
            IEnumerable<StoredDeviceInfo> enumerable;
#pragma warning disable CS8509
            switch (byAction)
#pragma warning restore CS8509
            {
#pragma warning disable CA1508
                case StoreDeviceProperties.SelectionPriority: enumerable = _storedDevices.Query().OrderByDescending((o) => o.SelectionPriority).ToEnumerable();
                    break;
                case StoreDeviceProperties.Inserted: enumerable = _storedDevices
                         .Query()
                         .Where(s => s.Inserted > 0)
                         .OrderByDescending((o) => o.Inserted)
                         .ToEnumerable();
                    break;
                case StoreDeviceProperties.Selected: enumerable = _storedDevices
                         .Query()
                         .Where(s => s.Selected > 0)
                         .OrderByDescending((o) => o.Selected)
                         .ToEnumerable();
                    break;
                case StoreDeviceProperties.SysDefault: enumerable = _storedDevices
                         .Query()
                         .Where(s => s.SysDefault > 0)
                         .OrderByDescending((o) => o.SysDefault)
                         .ToEnumerable();
                    break;
                default:
                    {
                        enumerable = new List<StoredDeviceInfo>();
                        break;
                    }
#pragma warning restore CA1508
            }
            // Falls back to priority order when no stored device has a non-zero value for the
            // requested timestamp.
            if (StoreDeviceProperties.SelectionPriority != byAction && enumerable.Count() == 0)
            {
                // If can not find the result, just use prefered priority.
                enumerable = _storedDevices
                         .Query()
                         .OrderByDescending((o) => o.SelectionPriority)
                         .ToEnumerable();
            }
            // The first stored device in the chosen order that is also present is returned; null
            // if none of them is present.
            foreach (var itm in enumerable)
            {
                if (existingDevices.TryFind(itm.Id, out result))
                {
                    break;
                }
            }
            return result;
        }

        private bool CheckInvent(IAudioDevice inventedDevice)
        {
            StoredDeviceInfo dbDeviceInfo;
            dbDeviceInfo = _storedDevices.FindById(inventedDevice.Id);
            if (dbDeviceInfo == null)
            {
                // Strips a leading "<digits>- " prefix so "2- Speakers" and "Speakers" are treated
                // as the same device name; the remainder is escaped so it matches literally.
                var reMatch = Regex.Escape(System.Text.RegularExpressions.Regex.Replace(inventedDevice.InterfaceName, "^\\d*\\-\\s", ""));
                // Matches a stored name equal to the bare name, or the bare name behind any
                // numeric "N- " prefix, e.g. "Speakers" matches "Speakers" and "3- Speakers".
                var regexFilter = $"^{reMatch}$|^\\d*\\-\\s{reMatch}$";
                var prefDevices = _storedDevices.Find(x => Regex.IsMatch(x.InterfaceName, regexFilter), 0);
                StoredDeviceInfo prefDevice = null;
                dbDeviceInfo = inventedDevice.StoredDeviceInfo();
                dbDeviceInfo.Inserted = DateTime.Now.Ticks;
                if (prefDevices.Count() > 0)
                {
                    // When several same-named devices are stored, the new entry inherits from the
                    // one with the highest SelectionPriority; on a tie the later one wins.
                    prefDevice = prefDevices.Aggregate((itm1, itm2) => itm1.SelectionPriority > itm2.SelectionPriority ? itm1 : itm2);
                    dbDeviceInfo.SelectionPriority = prefDevice.SelectionPriority;
                    dbDeviceInfo.Selected = prefDevice.Selected;
                }

                _storedDevices.Insert(dbDeviceInfo);
                _logger.LogInfo("(AudioDeviceSelector) - CheckInvent device ID: " + inventedDevice.Id +
                    ", Name: " + inventedDevice.DisplayName + ", " +
                    $"Insert with SelectionPriority: {dbDeviceInfo.SelectionPriority}. dup: {prefDevice?.SelectionPriority}");
                if (prefDevice == null)
                {
                    // Only a device with no stored namesake reports true, which makes the caller
                    // raise it to the top priority; an inherited priority is kept as is.
                    return true;// true invent with new priority
                }
            }
            // Also false when the device was already stored, so the caller reads its existing
            // priority instead.
            return false;
        }

        private int GetDevicePriority(IAudioDevice device)
        {
            StoredDeviceInfo dbDeviceInfo;
            dbDeviceInfo = _storedDevices.FindById(device.Id);
            if (dbDeviceInfo != null)
                return dbDeviceInfo.SelectionPriority;
            return 0;
        }

        internal bool StoreDeviceAndActions(IAudioDevice device, StoreDeviceProperties action)
        {
            try
            {
                // The default-device wrapper is never recorded, and a null device is simply
                // rejected.
                if (null == device || device is AudioDefaultDevice)
                    return false;
                // Any storage error is logged and reported as false rather than thrown.
                return _storedDevices.UpsertTimedAction(device, action);
            }
            catch (Exception e) { _logger.LogError(e); return false; }
        }

        internal int SetDevicePriorityToHighest(IAudioDeviceCollection existingDevices, IAudioDevice device)
        {
            try
            {
                if (null == device || device is AudioDefaultDevice)
                    return 0;
                return SetHighestPriority(existingDevices, device);
            }
            catch (Exception e) { _logger.LogError(e); return 0; }
        }

        internal int CheckAndAssignPriority(IAudioDeviceCollection existingDevices, IAudioDevice device)
        {
            var prefIndex = 0;
            // Ignored types get priority 0 and are never stored here.
            if (IsInIgnoreList(device))
            {
                return prefIndex;
            }
            // CheckInvent inserts unknown devices, so the priority lookup below always finds a
            // stored entry for them.
            if (CheckInvent(device))
            {
                prefIndex = SetDevicePriorityToHighest(existingDevices, device);
            }
            else
            {
                prefIndex = GetDevicePriority(device);
                ((AudioDevice)device)?.SetPreferredIndex(prefIndex);
            }
            return prefIndex;
        }

        /// <summary>
        /// When an external event occurs such as a device being added or removed, before calling this function,
        /// it is assumed that existingDevices is updated and contains up-to-date data.
        /// At this point this method doesn`t remove devices from the store, simply updates existing and adds new ones on stored devices collection.
        /// <br>
        /// This algoritm takes into account the device performance charactaristics for selection preference.
        /// e.g. if audio input have 3 physical devices, each of them will get a unique priority based
        /// on it`s device type preference. (Preference is: USB > Bluetoth > Build-In)
        /// <br>
        /// When the event is triggered by the user before the storage is sorted, 
        /// we should explicitly call this function for consistent results to determine the high-priority device.
        /// </summary>
        /// <param name="existingDevices"> Updated list of devices pulled from core library.
        /// This list is assumed to be up-to-date and to contain all available devices.</param>
        internal void SetConcurrentPriority(IAudioDeviceCollection existingDevices)
        {
            try
            {
                var maxPriority = _storedDevices.Count() > 0 ? _storedDevices.Max(k => k.SelectionPriority) : 0;
                var grouped = new Dictionary<int, List<IAudioDevice>>();
                foreach (var device in existingDevices)
                {
                    // The default-device wrapper is never stored or ranked.
                    if (device is not AudioDefaultDevice)
                    {
                        var iFclass = (int)device.IFClassEnum();
                        (device as AudioDevice)?.SetPreferredIndex((IsInIgnoreList(device) ? 0 : 1));

                        if (grouped.ContainsKey(iFclass))
                        {
                            grouped[iFclass].Add(device);
                        }
                        else
                        {
                            var listOfDevices = new List<IAudioDevice>();
                            listOfDevices.Add(device);
                            grouped.Add(iFclass, listOfDevices);
                        }
                    }
                }
                var cascadeLevelStep = 1;
                // Each group's Selected values are offset below the current time, so newly
                // inserted devices sort behind any Selected value stamped from now on while
                // keeping their relative order.
                var deltaSelected = DateTime.Now.Ticks - grouped.Count;// shift delta of selected time to preserve previous sort on that field. 
                foreach (var groupedDevices in grouped.OrderBy(o => o.Key))
                {
                    foreach (var device in groupedDevices.Value)
                    {
                        // cascadeLevelStep keeps growing across all groups, so later groups
                        // (higher interface class) get larger priorities; ignored devices have
                        // PreferenceIndex 0 and stay at maxPriority. With maxPriority 5 and three
                        // devices of index 1, the results are 6, 7 and 8.
                        var newPriority = maxPriority + (device.PreferenceIndex * cascadeLevelStep++);
                        // The Selected stamp follows the same order as the priority, e.g. priority
                        // 7 with maxPriority 5 gives deltaSelected + 2.
                        InsertWithPriority(device, newPriority, deltaSelected + newPriority - maxPriority);
                    }
                }

                // If this is the first invocation then we don't have sufficient information
                // to determine the top device. (SelectionPriority stored in _storedDevices is fresh and no priority info)
                // We are in the state when OS preference priority have to be used. 
                // At this point preferences are set by device characteristics (eg. Bluetooth have less priority than USB device).
                // So what we need is find the OS top, and make it the Highest priority on round robin.
                if (WasEmptyStoredDevices)
                {
                    // On the first run the stored list has just been filled from connection types,
                    // so the best-ranked device present is raised once more to become the clear
                    // top choice.
                    var deviceHigh = getFilteredFirstDevice(existingDevices);
                    SetHighestPriority(existingDevices, deviceHigh);
                }
                // Normalizing after raising priorities makes the stored values consecutive again,
                // starting from 1.
                NormalizeStoredDevices(existingDevices);
                var sb = new StringBuilder("\n");
                DumpDiagnosticInfo(sb, 8);
                _logger.LogInfo($"(AudioDeviceSelector) - After normalizing: {sb}");
            }
            catch (Exception e) { _logger.LogError(e, "Error on SetConcurrentPriority."); }
        }

        /// <summary>
        /// Potentially inserts a device into a storage.
        /// If device is already stored, no operation is done on a storage.
        /// </summary>
        /// <param name="device">The object to be inserted in storage if the device is not stored.</param>
        /// <returns>True if the device was inserted into the storage.</returns>
        private bool InsertWithPriority(IAudioDevice device, int prefIndex, long selectedDT)
        {
            var ret = false;
            try
            {
                // An already stored device is left untouched, so repeated calls do not change its
                // priority.
                if (_storedDevices.FindById(device.Id) == null)
                {
                    var reMatch = Regex.Escape(Regex.Replace(device.InterfaceName, "^\\d*\\-\\s", ""));
                    var regexFilter = $"^{reMatch}$|^\\d*\\-\\s{reMatch}$";
                    var prefDevices = _storedDevices.Find(x => Regex.IsMatch(x.InterfaceName, regexFilter), 0);
                    StoredDeviceInfo prefDevice = null;
                    var dbDeviceInfo = device.StoredDeviceInfo();
                    dbDeviceInfo.Inserted = DateTime.Now.Ticks;
                    if (prefDevices.Count() > 0)
                    {
                        prefDevice = prefDevices.Aggregate((itm1, itm2) => itm1.SelectionPriority > itm2.SelectionPriority ? itm1 : itm2);
                        // A namesake's priority overrides the computed one, so a device
                        // reconnected under a new Id keeps its earlier rank.
                        prefIndex = prefDevice.SelectionPriority;
                        dbDeviceInfo.Selected = prefDevice.Selected;
                    }
                    else
                    {
                        // Only devices with no namesake take the computed Selected stamp; others
                        // keep the namesake's stamp.
                        dbDeviceInfo.Selected = selectedDT;
                    }
                    dbDeviceInfo.SelectionPriority = prefIndex;

                    _storedDevices.Insert(dbDeviceInfo);
                    ret = true;
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
        private int SetHighestPriority(IAudioDeviceCollection existingDevices, IAudioDevice device)
        {
            if (device == null)
                return 0;
            var dbDeviceInfo = _storedDevices.FindById(device.Id);
            // One above the current maximum; Max throws on an empty collection, which the caller's
            // catch turns into 0.
            var hightestPrefIndex = _storedDevices.Max(k => k.SelectionPriority) + 1;
            if (dbDeviceInfo != null)
            {
                dbDeviceInfo.SelectionPriority = hightestPrefIndex;
                // Raising the priority also counts as a fresh selection, so ordering by Selected
                // agrees with it.
                dbDeviceInfo.Selected = DateTime.Now.Ticks;
                _storedDevices.Update(dbDeviceInfo);
                ((AudioDevice)device)?.SetPreferredIndex(dbDeviceInfo.SelectionPriority);
                _logger.LogInfo($"(AudioDeviceSelector) - Found device ({device.Id}), update the SelectionPriority to {hightestPrefIndex}.");
            }
            else
            {
                var t = device.StoredDeviceInfo();
                t.SelectionPriority = hightestPrefIndex;
                t.Inserted = t.Selected = DateTime.Now.Ticks;
                // Upsert is used because the device was not found by Id and is being added for the
                // first time here.
                _storedDevices.Upsert(t);
                _logger.LogInfo($"(AudioDeviceSelector) - Insert device ({device.Id}), update the SelectionPriority to {hightestPrefIndex}.");
            }
            return hightestPrefIndex;
        }
        private void NormalizeStoredDevices(IAudioDeviceCollection existingDevices)
        {
            var i = 1;
            // Renumbers every stored device to 1..N in ascending priority order, including devices
            // that are not connected now; equal priorities end up in the order the query returns
            // them.
            foreach (var storedDevice in _storedDevices.Query().OrderBy(o => o.SelectionPriority, Query.Ascending).ToEnumerable())
            {
                storedDevice.SelectionPriority = i++;
                // Only devices that are present get their in-memory preferred index updated.
                if (existingDevices.TryFind(storedDevice.Id, out IAudioDevice result))
                {
                    (result as AudioDevice)?.SetPreferredIndex(storedDevice.SelectionPriority);
                }
                _storedDevices.Update(storedDevice);
            }
        }
        private bool IsInIgnoreList(IAudioDevice device)
        {
            // These form factors are never chosen automatically.
            if (device.EndpointFormFactor == EndpointFormFactor.UnknownFormFactor || device.EndpointFormFactor == EndpointFormFactor.UnknownDigitalPassthrough || device.EndpointFormFactor == EndpointFormFactor.DigitalAudioDisplayDevice)
            {
                _logger.LogInfo($"(AudioDeviceSelector) - The {device.Id} : ({device.DisplayName}) is in IgnoreList.");
                return true;
            }
            return false;
        }

        public void DumpDiagnosticInfo(StringBuilder sb, int indent)
        {
            foreach (var p in _storedDevices.FindAll().OrderBy(k => k.SelectionPriority))
            {
                sb.AppendLine($"{p}");
            }
        }

    }

}
