/*
 * Decides whether an audio device may be used for headset voice by matching its interface name
 * against three sources: system lists downloaded from the backend, admin lists delivered by the
 * account manager, and a per-user list of locally allowed devices. System lists live in memory and
 * in two KLiteDB collections, while admin and local lists are saved through settings storage. The
 * constructor loads all of them from storage and then subscribes to account events.
 * RefreshSystemLists starts a two-step download (list info, then the list file, skipped when the
 * checksum matches), and RefreshAdminLists asks the account manager, whose AdminListsChanged event
 * brings the new lists. ListsChanged and DeviceHvcTypeChanged tell listeners when results may
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Properties;
using RestSharp;

namespace Brirelor.AppHelper
{
    public class HeadsetListManager : IHeadsetListManager
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(HeadsetListManager));


        private ISettingsStorage _settingsStorage;
        private readonly IAccountManager _accountManager;
        private readonly IKLiteDB _kLiteDB;
        private readonly IBrirelorWebClient _brirelorWebClient;

        /// <summary>
        /// Names of the collections that ReadSystemListsFromDB reads and WriteSystemListsToDB drops
        /// and refills.
        /// </summary>
        private const string SYSTEM_ALLOWED_COLLECTION = "HeadsetSystemAllowed";
        private const string SYSTEM_BLOCKED_COLLECTION = "HeadsetSystemBlocked";
        /// <summary>
        /// Set under _locker in RefreshSystemLists and cleared on every exit path of the info
        /// handler and of FetchSystemLists, so a second refresh is refused while one is running.
        /// </summary>
        private bool _systemListsRefreshInProgress = false;
        /// <summary>
        /// Stamp of the admin lists now held; RefreshAdminLists compares against it, and after
        /// logout it is null, so any non-null stamp triggers a fetch.
        /// </summary>
        private string _adminListsLastUpdated;

        public event EventHandler ListsChanged;
        public event EventHandler<string> DeviceHvcTypeChanged;

        /// <summary>
        /// System entries are lower-cased at download and matched as substrings of the lower-cased
        /// device name.
        /// </summary>
        private List<HeadsetListType> _systemAllowedDeviceNames = new List<HeadsetListType>();
        private List<HeadsetListType> _systemBlockedDeviceNames = new List<HeadsetListType>();
        private List<string> _adminAllowedDeviceNames = new List<string>();
        private List<string> _adminBlockedDeviceNames = new List<string>();
        private List<string> _adminManualDeviceNames = new List<string>();
        private List<string> _localAllowedDeviceNames = new List<string>();
        /// <summary>
        /// Names from the system lists that have already matched some device, searched first by
        /// GetHeadsetVcDeviceType.
        /// </summary>
        private List<string> _systemAllowedDeviceCache = new List<string>();
        private List<string> _systemBlockedDeviceCache = new List<string>();
        private object _locker = new object();

        public HeadsetListManager(IAccountManager accountManager, ISettingsStorage settingsStorage, IKLiteDB kLiteDB,
            IBrirelorWebClient brirelorWebClient)
        {
            _brirelorWebClient = brirelorWebClient;
            _kLiteDB = kLiteDB;
            _accountManager = accountManager;
            _settingsStorage = settingsStorage;
            // Loaded from storage so that after a restart RefreshAdminLists with an unchanged
            // stamp does not fetch again.
            _adminListsLastUpdated = _settingsStorage.HeadsetVcAdminListsLastUpdated;

            // Every list is filled from storage before any refresh, so lookups work offline with
            // the last saved data.
            ReadSystemListsFromDB();
            ReadAdminListsFromDB();
            ReadLocalAllowedDevices();

            _accountManager.AdminListsChanged += HandleAdminListsChanged;
            _accountManager.StateChanged += HandleAccountManagerStateChanged;
        }

        /// <summary>
        /// Logout empties admin and user lists in memory only and forgets the admin lists' stamp, so
        /// the next user's profile fetches them; stored settings are untouched. Login reloads only
        /// the user list, while admin lists arrive through AdminListsChanged.
        /// </summary>
        private void HandleAccountManagerStateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State == AccountManagerState.LoggedOut)
            {
                _adminAllowedDeviceNames.Clear();
                _adminBlockedDeviceNames.Clear();
                _adminManualDeviceNames.Clear();
                _localAllowedDeviceNames.Clear();
                _adminListsLastUpdated = null;
            }
            else if (e.State == AccountManagerState.LoggedIn)
            {
                ReadLocalAllowedDevices();
            }
        }

        private void UpdateSystemListsLastUpdatedSetting()
        {
            // RefreshSystemLists compares this time with the refresh interval; it is also written
            // when the checksum matches, so an unchanged list still postpones the next check.
            Settings.Default.HeadsetListLastUpdated = DateTime.UtcNow;
            AppConfigHelper.SettingsDefaultSave(nameof(UpdateSystemListsLastUpdatedSetting));
        }

        private void UpdateSystemListsChecksum(string checksum)
        {
            Settings.Default.HeadsetListChecksum = checksum;
            AppConfigHelper.SettingsDefaultSave(nameof(UpdateSystemListsChecksum));
        }

        /// <summary>
        /// Callback of DoAsyncRequest. Every failure path clears the in-progress flag itself; on
        /// success FetchSystemLists takes over and clears it when done.
        /// </summary>
        private void FetchHeadsetVCListInfoResponseHandler(BrirelorWebClientResponse<HeadsetVCListInfo> resourceResponse,
            object err)
        {
            if (err != null)
            {
                var errResponse = err as IRestResponse;
                _logger.LogError($"FetchHeadsetVCListInfo error: {errResponse.StatusCode}, {errResponse.Content}");
                _systemListsRefreshInProgress = false;
                return;
            }

            if (resourceResponse == null || resourceResponse.data == null)
            {
                _logger.LogError($"FetchHeadsetVCListInfo empty response");
                _systemListsRefreshInProgress = false;
                return;
            }

            var response = resourceResponse.data;

            // If the stored checksum equals the one reported now, the file is not downloaded and
            // only the last-updated time moves forward.
            if (Settings.Default.HeadsetListChecksum == response.info.sha256_checksum)
            {
                _logger.LogInfo($"Headset lists are up to date. Skipping refresh.");
                _systemListsRefreshInProgress = false;
                UpdateSystemListsLastUpdatedSetting();
                return;
            }

            // A relative or malformed URL is rejected here, before the Uri constructor below would
            // throw on it.
            if (!Uri.IsWellFormedUriString(response.url, UriKind.Absolute))
            {
                _logger.LogError("Headset list URL was incomplete, URL: {0}", response.url);
                _systemListsRefreshInProgress = false;
                return;
            }

            FetchSystemLists(new System.Uri(response.url), response.info.sha256_checksum);
        }

        /// <summary>
        /// Runs as async void, so all failures are handled inside; the in-memory lists change only
        /// after every check below has passed.
        /// </summary>
        private async void FetchSystemLists(Uri systemListsURL, string checksum)
        {
            var systemListsClient = new RestClient(systemListsURL.GetLeftPart(UriPartial.Authority));
            var systemListsRequest = new RestRequest(systemListsURL, Method.GET);
            IRestResponse<HeadsetVCLists> response = null;

            try
            {
                response = await systemListsClient.ExecuteAsync<HeadsetVCLists>(systemListsRequest);

                if (!response.StatusCode.IsSuccess())
                {
                    _logger.LogError(
                        $"HeadsetVCList file download error. StatusCode:{response.StatusCode}, [{response.Content}]");
                    _systemListsRefreshInProgress = false;
                    return;
                }

                if (response.Data == null)
                {
                    _logger.LogError($"HeadsetVCList file download error: null data");
                    _systemListsRefreshInProgress = false;
                    return;
                }

                // One entry without a name rejects the whole download and keeps the current lists
                // and checksum.
                if (response.Data.allow_list.Exists(x => x.name == null) ||
                    response.Data.block_list.Exists(x => x.name == null))
                {
                    SentryHelper.SendWarning(new Exception("Wrong system lists received"),
                        "System Lists have invalid name",
                        _logger);
                    _systemListsRefreshInProgress = false;
                    return;
                }

                // Fields are replaced before WriteSystemListsToDB because it writes these fields.
                _systemAllowedDeviceNames = response.Data.allow_list.Select(x => new HeadsetListType
                {
                    InterfaceName = x.name.ToLower()
                }).ToList();
                _systemBlockedDeviceNames = response.Data.block_list.Select(x => new HeadsetListType
                {
                    InterfaceName = x.name.ToLower()
                }).ToList();

                // The time and checksum are saved only when the write returns; if it throws, the
                // catch below skips both.
                WriteSystemListsToDB();
                UpdateSystemListsLastUpdatedSetting();
                UpdateSystemListsChecksum(checksum);
            }
            catch (Exception ex)
            {
                // Attaches the response for the report; it is still null if ExecuteAsync itself
                // threw.
                ex.Data["Response"] = response;
                SentryHelper.SendWarning(ex, "HeadsetVCList async request caught an exception.", _logger);
            }

            // Reached after success and after a caught exception alike.
            _systemListsRefreshInProgress = false;
        }

        private void WriteSystemListsToDB()
        {
            try
            {
                // Caches are emptied because a cached name may be missing from the new lists;
                // dropping the collections keeps InsertBulk from adding to the old entries.
                ClearLocalSystemLists();

                var systemAllowedColl = _kLiteDB.GetCollection<HeadsetListType>(SYSTEM_ALLOWED_COLLECTION);
                var systemBlockedColl = _kLiteDB.GetCollection<HeadsetListType>(SYSTEM_BLOCKED_COLLECTION);

                systemAllowedColl.InsertBulk(_systemAllowedDeviceNames);
                systemBlockedColl.InsertBulk(_systemBlockedDeviceNames);

                // Raised only after both collections are written.
                ListsChanged?.Invoke(this, EventArgs.Empty);

                _logger.LogInfo($"BVCSystemLists successfully updated.");
            }
            catch (Exception e)
            {
                SentryHelper.SendWarning(e, "WriteSystemListsToDB failed.", _logger);
                // The caller then keeps the old checksum, so the next refresh downloads again.
                throw;
            }
        }

        private void WriteAdminListsToDB()
        {
            // Stores the same list objects held in memory, then notifies listeners.
            _settingsStorage.HeadsetVcAdminAllowedDevices = _adminAllowedDeviceNames;
            _settingsStorage.HeadsetVcAdminBlockedDevices = _adminBlockedDeviceNames;
            _settingsStorage.HeadsetVcAdminManualDevices = _adminManualDeviceNames;
            ListsChanged?.Invoke(this, EventArgs.Empty);

            _logger.LogInfo($"BVCAdminLists successfully updated.");
        }

        private void ClearLocalSystemLists()
        {
            _systemAllowedDeviceCache.Clear();
            _systemBlockedDeviceCache.Clear();

            if (_kLiteDB.CollectionExists(SYSTEM_ALLOWED_COLLECTION))
            {
                _kLiteDB.DropCollection(SYSTEM_ALLOWED_COLLECTION);
            }

            if (_kLiteDB.CollectionExists(SYSTEM_BLOCKED_COLLECTION))
            {
                _kLiteDB.DropCollection(SYSTEM_BLOCKED_COLLECTION);
            }
        }

        /// <summary>
        /// Empties admin lists in memory and in storage without raising ListsChanged or changing
        /// the stamp.
        /// </summary>
        private void ClearLocalAdminLists()
        {
            _adminAllowedDeviceNames.Clear();
            _adminBlockedDeviceNames.Clear();
            _adminManualDeviceNames.Clear();

            _settingsStorage.HeadsetVcAdminAllowedDevices = _adminAllowedDeviceNames;
            _settingsStorage.HeadsetVcAdminBlockedDevices = _adminBlockedDeviceNames;
            _settingsStorage.HeadsetVcAdminManualDevices = _adminManualDeviceNames;
        }

        /// <summary>
        /// A missing collection leaves its list as it was (empty after construction); on error the
        /// lists keep whatever was read before the failure.
        /// </summary>
        private void ReadSystemListsFromDB()
        {
            try
            {
                if (_kLiteDB.CollectionExists(SYSTEM_ALLOWED_COLLECTION))
                {
                    _systemAllowedDeviceNames = _kLiteDB.GetCollection<HeadsetListType>(SYSTEM_ALLOWED_COLLECTION)
                    .FindAll().ToList();
                }

                if (_kLiteDB.CollectionExists(SYSTEM_BLOCKED_COLLECTION))
                {
                    _systemBlockedDeviceNames = _kLiteDB.GetCollection<HeadsetListType>(SYSTEM_BLOCKED_COLLECTION)
                    .FindAll().ToList();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to retrieve System lists from LiteDB.");
            }
        }

        private void ReadAdminListsFromDB()
        {
            _adminAllowedDeviceNames = _settingsStorage.HeadsetVcAdminAllowedDevices;
            _adminBlockedDeviceNames = _settingsStorage.HeadsetVcAdminBlockedDevices;
            _adminManualDeviceNames = _settingsStorage.HeadsetVcAdminManualDevices;
        }

        /// <summary>
        /// Entries without a name are dropped one by one, whereas a download of system lists is
        /// rejected as a whole.
        /// </summary>
        private void HandleAdminListsChanged(object sender, HeadsetVCLists e)
        {
            // Lower-cased like the system names, since lookups lower-case the device name.
            _adminAllowedDeviceNames = new List<string>(e.allow_list.Where(x => x.name != null).Select(x => x.name.ToLower()));
            _adminBlockedDeviceNames = new List<string>(e.block_list.Where(x => x.name != null).Select(x => x.name.ToLower()));
            _adminManualDeviceNames = new List<string>(e.manual_list.Where(x => x.name != null).Select(x => x.name.ToLower()));

            WriteAdminListsToDB();

            // The stamp comes from the user profile, not the event, and is stored after the lists;
            // any missing link in the chain gives null.
            _adminListsLastUpdated = _accountManager?.UserProfileInfo?.settings?.nc_out?.headset_vc?.team_devices?.last_updated;
            _settingsStorage.HeadsetVcAdminListsLastUpdated = _adminListsLastUpdated;
        }

        /// <summary>
        /// Force skips only the interval check, not the in-progress guard. Example: with a 24-hour
        /// interval and a last update 10 hours ago, a call without force returns at once.
        /// </summary>
        public void RefreshSystemLists(bool force = false)
        {
            if (!force)
            {
                if (DateTime.UtcNow - Settings.Default.HeadsetListLastUpdated <
                    Settings.Default.HeadsetListsRefreshInterval)
                {
                    _logger.LogInfo($"No need to update headset lists, skipping refresh. Force: {force}");
                    return;
                }
            }

            // The lock makes the check and the set one step, so two callers cannot both start a
            // download.
            lock (_locker)
            {
                if (_systemListsRefreshInProgress)
                {
                    _logger.LogInfo($"HeadsetVCListInfo fetching is in progress. Skipping refresh.");
                    return;
                }

                _systemListsRefreshInProgress = true;
            }

            _logger.LogInfo($"Start HeadsetVCListInfo fetching...");
            _brirelorWebClient.DoAsyncRequest<HeadsetVCListInfo>(new FetchHeadsetVCListInfoRequestInfo(),
                FetchHeadsetVCListInfoResponseHandler);
        }

        /// <summary>
        /// Only asks for the lists; the stamp is updated when AdminListsChanged arrives. Example:
        /// stored stamp "A" and lastUpdated "A" without force do nothing.
        /// </summary>
        public void RefreshAdminLists(string lastUpdated, bool force = false)
        {
            if (force || lastUpdated != _adminListsLastUpdated)
            {
                _accountManager.AdminListsAsync();
            }
        }

        /// <summary>
        /// Returns the first match in a fixed order: sample rate, admin blocked, admin allowed,
        /// admin manual, system blocked, system allowed, local list. Example: "usb headset" with
        /// "usb" in the admin blocked list is AdminBlocked even if the system list allows it. Any
        /// exception, such as a null name, gives Undefined.
        /// </summary>
        public HeadsetVcDeviceType GetHeadsetVcDeviceType(string interfaceName, uint nSamplesPerSec)
        {
            try
            {
                // Example: 8000 Hz is SystemBlocked before any list is checked; 16000 Hz goes on.
                if (nSamplesPerSec < 16000)
                {
                    return HeadsetVcDeviceType.SystemBlocked;
                }

                var lowerInterfaceName = interfaceName.ToLower();

                foreach (var deviceName in _adminBlockedDeviceNames)
                {
                    if (lowerInterfaceName.Contains(deviceName))
                    {
                        return HeadsetVcDeviceType.AdminBlocked;
                    }
                }

                foreach (var deviceName in _adminAllowedDeviceNames)
                {
                    if (lowerInterfaceName.Contains(deviceName))
                    {
                        return HeadsetVcDeviceType.AdminAllowed;
                    }
                }

                foreach (var deviceName in _adminManualDeviceNames)
                {
                    if (lowerInterfaceName.Contains(deviceName))
                    {
                        // A manual match ends the search: only an exact, case-sensitive entry in
                        // the local list allows it, and system lists are never consulted.
                        return _localAllowedDeviceNames.Contains(interfaceName)
                            ? HeadsetVcDeviceType.LocalAllowed
                            : HeadsetVcDeviceType.Undefined;
                    }
                }

                // The caches hold system entries that already matched a device and are searched
                // before the full list of their kind (the allowed one after the whole blocked
                // list). They are emptied only when new system lists are written.
                foreach (var deviceName in _systemBlockedDeviceCache)
                {
                    if (lowerInterfaceName.Contains(deviceName))
                    {
                        return HeadsetVcDeviceType.SystemBlocked;
                    }
                }

                // A hit is remembered in the matching cache so later calls for similar names stop
                // in the short cache loops.
                foreach (var deviceName in _systemBlockedDeviceNames)
                {
                    if (lowerInterfaceName.Contains(deviceName.InterfaceName))
                    {
                        _systemBlockedDeviceCache.Add(deviceName.InterfaceName);
                        return HeadsetVcDeviceType.SystemBlocked;
                    }
                }

                foreach (var deviceName in _systemAllowedDeviceCache)
                {
                    if (lowerInterfaceName.Contains(deviceName))
                    {
                        return HeadsetVcDeviceType.SystemAllowed;
                    }
                }

                foreach (var deviceName in _systemAllowedDeviceNames)
                {
                    if (lowerInterfaceName.Contains(deviceName.InterfaceName))
                    {
                        _systemAllowedDeviceCache.Add(deviceName.InterfaceName);
                        return HeadsetVcDeviceType.SystemAllowed;
                    }
                }

                // Compared with the name as given, not lower-cased, and as a whole, not as a
                // substring.
                if (_localAllowedDeviceNames.Contains(interfaceName))
                {
                    return HeadsetVcDeviceType.LocalAllowed;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetHeadsetVcDeviceType thrown exception for device: {0} ", interfaceName);
            }

            return HeadsetVcDeviceType.Undefined;
        }

        /// <summary>
        /// Duplicates are kept: adding a name twice and removing it once leaves one entry.
        /// </summary>
        public void AddLocalAllowedDevice(string deviceInterfaceName)
        {
            _localAllowedDeviceNames.Add(deviceInterfaceName);
            _settingsStorage.HeadsetVcLocalAllowedDevices = _localAllowedDeviceNames;
            // Names the one device whose result may change; ClearLocalAllowedDevices raises
            // ListsChanged instead.
            DeviceHvcTypeChanged?.Invoke(this, deviceInterfaceName);
        }

        public void RemoveLocalAllowedDevice(string deviceInterfaceName)
        {
            _localAllowedDeviceNames.Remove(deviceInterfaceName);
            _settingsStorage.HeadsetVcLocalAllowedDevices = _localAllowedDeviceNames;
            DeviceHvcTypeChanged?.Invoke(this, deviceInterfaceName);
        }

        public void ClearLocalAllowedDevices()
        {
            _localAllowedDeviceNames.Clear();
            _settingsStorage.HeadsetVcLocalAllowedDevices = _localAllowedDeviceNames;
            ListsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ReadLocalAllowedDevices()
        {
            // Replaces the list with what storage returns; called at construction and after each
            // login.
            _localAllowedDeviceNames = _settingsStorage.HeadsetVcLocalAllowedDevices;
            ListsChanged?.Invoke(this, EventArgs.Empty);
        }

        public List<string> GetLocalAllowedDevices()
        {
            // Returns the list held here, so changes made by the caller also change lookups.
            return _localAllowedDeviceNames;
        }

        /// <summary>
        /// True only for LocalAllowed, AdminAllowed and SystemAllowed; blocked and Undefined
        /// results give false.
        /// </summary>
        public bool IsHeadsetVcCompatible(string interfaceName, uint nSamplesPerSec)
        {
            var deviceHvcType = GetHeadsetVcDeviceType(interfaceName, nSamplesPerSec);
            return deviceHvcType == HeadsetVcDeviceType.LocalAllowed ||
                   deviceHvcType == HeadsetVcDeviceType.AdminAllowed ||
                   deviceHvcType == HeadsetVcDeviceType.SystemAllowed;
        }
    }
}
