/*
 * Persists per-user application settings as string records in a LiteDB collection and exposes each
 * one as a typed property. Every getter calls Get, which builds a key from the setting name and
 * the current account's id, reads that record, and turns the stored text back into the property
 * type through a lambda. A missing record or a failed read yields the default fixed in the
 * constructor. Every setter calls Set, which serializes the value, upserts the record under the
 * same key and forces a checkpoint. The private fields mirror the last value this instance read or
 * wrote, and Set uses them only as the old value in its log line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LiteDB;
using Shared.Helpers;
using Newtonsoft.Json;
using Brirelor.Models.Update;
using Brirelor.Models;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using System.Text.Json;

namespace Brirelor.AppHelper
{
    public class SettingsStorage : ISettingsStorage
    {
        /// <summary>
        /// Holds ten of the property names and is built once, when the type is first used. It
        /// shares no state with instances, and neither Get nor Set reads it.
        /// </summary>
        public static List<string> SettingsList = BuildList();
        /// <summary>
        /// All settings live in the UserSetting collection of this database, and each read and each
        /// write opens that collection again.
        /// </summary>
        private readonly IKLiteDB _liteDB;
        /// <summary>
        /// Supplies the current user's id, which is part of every record key, so each account keeps
        /// its own copy of every setting.
        /// </summary>
        private readonly IAccountManager _accountManager;
        private readonly ILogger _logger;

        /// <summary>
        /// These cached values are overwritten on every property read and write. Getters always go
        /// back to the store, so these fields are never returned without a fresh read.
        /// </summary>
        private string _lastAvailableVersion;
        private Strategy _lastAvailableVersionStrategy;
        private PNCFeatureState _pncFeatureState;
        private HeadsetVcState _headsetVcState;
        private MicVolumeMappingType _micVolumeMappingType;
        private uint _headsetVcBannerShowCount;
        private uint _headsetVcNotificationShowCount;
        private UIModelSelStrategy _modelSelStrategy;

        private bool _firstLatestCallSummaryShown;
        private List<string> _headsetVcLocalAllowedDevices;
        private List<string> _headsetVcAdminAllowedDevices;
        private List<string> _headsetVcAdminBlockedDevices;
        private List<string> _headsetVcAdminManualDevices;
        private uint _updateRemindedCount;
        private DateTime? _updatePopupNextShowTime;
        private bool _neverShowUpdatePopup;
        private bool _echoCancellationState;
        /// <summary>
        /// Defaults are fixed once in the constructor. They are returned when no record exists for
        /// the current user or when reading the record throws.
        /// </summary>
        private readonly string _lastAvailableVersionDefault;
        private readonly Strategy _lastAvailableVersionStrategyDefault;
        private readonly PNCFeatureState _pncFeatureStateDefault;
        private readonly HeadsetVcState _headsetVcStateDefault;
        private readonly MicVolumeMappingType _micVolumeMappingTypeDefault;
        private readonly uint _headsetVcBannerShowCountDefault;
        private readonly uint _headsetVcNotificationShowCountDefault;
        private readonly UIModelSelStrategy _modelSelStrategyDefault;

        private readonly bool _firstLatestCallSummaryShownDefault;
        private readonly List<string> _headsetVcLocalAllowedDevicesDefault;
        private readonly List<string> _headsetVcAdminAllowedDevicesDefault;
        private readonly List<string> _headsetVcAdminBlockedDevicesDefault;
        private readonly List<string> _headsetVcAdminManualDevicesDefault;
        private readonly uint _updateRemindedCountDefault;
        private readonly DateTime? _updatePopupNextShowTimeDefault;
        private readonly bool _neverShowUpdatePopupDefault;
        private readonly bool _echoCancellationStateDefault;
        private readonly string _headsetVcAdminListsLastUpdatedDefault;
        private string _headsetVcAdminListsLastUpdated;


        /// <summary>
        /// Throws ArgumentException, whose message is the parameter name, when either dependency is
        /// null. It then fixes the defaults and seeds each cached value from them, without touching
        /// the database.
        /// </summary>
        public SettingsStorage(IKLiteDB liteDB, IAccountManager accountManager)
        {
            if (liteDB == null)
            {
                throw new ArgumentException(nameof(liteDB));
            }
            if (accountManager == null)
            {
                throw new ArgumentException(nameof(accountManager));
            }
            _liteDB = liteDB;
            _accountManager = accountManager;
            _logger = LogWrapper.GetLogger(nameof(SettingsStorage));

            // The running application's version is the default, so until a value is stored
            // LastAvailableVersion reports the installed version.
            _lastAvailableVersionDefault = EnvHelper.BrirelorVersion.ToString();
            // Several defaults come from the application settings as integers and are cast to the
            // enums. In C# a number with no named member still casts without error.
            _lastAvailableVersionStrategyDefault = (Strategy)Properties.Settings.Default.LastAvailableVersionStrategy;

            _pncFeatureStateDefault = (PNCFeatureState)Properties.Settings.Default.PNCFeatureState;
            _headsetVcStateDefault = (HeadsetVcState)Properties.Settings.Default.HeadsetVcState;
            // These three defaults are fixed in code rather than read from the application
            // settings.
            _micVolumeMappingTypeDefault = MicVolumeMappingType.OptimalLevel;
            _headsetVcBannerShowCountDefault = 0;
            _headsetVcNotificationShowCountDefault = 0;
            _modelSelStrategyDefault = (UIModelSelStrategy)Properties.Settings.Default.UIModelSelStrategy;

            _firstLatestCallSummaryShownDefault = Properties.Settings.Default.FirstLatestCallSummaryShown;
            _headsetVcAdminListsLastUpdatedDefault = String.Empty;
            // Each default list is one instance shared by every read that falls back to it. A
            // caller that changes a returned default list therefore changes what later fallback
            // reads return.
            _headsetVcLocalAllowedDevicesDefault = new List<string>();
            _headsetVcAdminAllowedDevicesDefault = new List<string>();
            _headsetVcAdminBlockedDevicesDefault = new List<string>();
            _headsetVcAdminManualDevicesDefault = new List<string>();
            _updateRemindedCountDefault = UpdateManager.UpdateRemindedCountDefault;
            _updatePopupNextShowTimeDefault = null;
            _neverShowUpdatePopupDefault = Properties.Settings.Default.NeverShowUpdatePopup;
            _echoCancellationStateDefault = true;

            _lastAvailableVersion = _lastAvailableVersionDefault;
            _lastAvailableVersionStrategy = _lastAvailableVersionStrategyDefault;
            _pncFeatureState = _pncFeatureStateDefault;
            _headsetVcState = _headsetVcStateDefault;
            _micVolumeMappingType = _micVolumeMappingTypeDefault;
            _headsetVcBannerShowCount = _headsetVcBannerShowCountDefault;
            _headsetVcNotificationShowCount = _headsetVcNotificationShowCountDefault;
            _modelSelStrategy = _modelSelStrategyDefault;

            _firstLatestCallSummaryShown = _firstLatestCallSummaryShownDefault;
            _updateRemindedCount = _updateRemindedCountDefault;
            _updatePopupNextShowTime = _updatePopupNextShowTimeDefault;
            _neverShowUpdatePopup = _neverShowUpdatePopupDefault;
            _echoCancellationState = _echoCancellationStateDefault;

            // The cached lists start as the very same objects as the defaults, not as copies.
            _headsetVcLocalAllowedDevices = _headsetVcLocalAllowedDevicesDefault;
            _headsetVcAdminAllowedDevices = _headsetVcAdminAllowedDevicesDefault;
            _headsetVcAdminBlockedDevices = _headsetVcAdminBlockedDevicesDefault;
            _headsetVcAdminManualDevices = _headsetVcAdminManualDevicesDefault;

            _headsetVcAdminListsLastUpdated = _headsetVcAdminListsLastUpdatedDefault;
        }

        /// <summary>
        /// A stored setting: the serialized value plus the user and the setting name it belongs to.
        /// By LiteDB's convention the property named Id becomes the document key, so both the
        /// FindOne query and the Upsert match on it.
        /// </summary>
        private class UserSetting
        {
            public string Id { get; set; }
            public uint UserId { get; set; }
            public string SettingName { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// This parameterless constructor lets LiteDB's mapper create instances when it reads
            /// documents back.
            /// </summary>
            public UserSetting()
            {

            }

            public UserSetting(uint userId, string settingName, string value)
            {

                UserId = userId;
                SettingName = settingName;
                Value = value;
                // The key is the name followed by the user id. For example, setting
                // PNCFeatureState for user 42 gives PNCFeatureState_42. When no profile is loaded
                // the user id is 0, so all signed-out use shares one set of records.
                Id = $"{SettingName}_{UserId}";
            }
        }

        /// <summary>
        /// Using nameof keeps these strings in step with any property rename.
        /// </summary>
        private static List<string> BuildList()
        {
            return new List<string>(new string[]
            {
                nameof(LastAvailableVersion),
                nameof(LastAvailableVersionStrategy),
                nameof(PNCFeatureState),
                nameof(HeadsetVcState),
                nameof(ModelSelStrategy),
                nameof(FirstLatestCallSummaryShown),
                nameof(HeadsetVcLocalAllowedDevices),
                nameof(UpdateRemindedCount),
                nameof(UpdatePopupNextShowTime),
                nameof(NeverShowUpdatePopup),
            });
        }

        /// <summary>
        /// Reads one setting for the current user. The deserialize lambda returns a success flag
        /// and the parsed value. Its value is returned even when the flag is false, and the failure
        /// shows only as a log entry.
        /// </summary>
        private T Get<T>(string name, T defaultValue, Func<string, (bool, T)> deserialize)
        {
            T returnValue;
            UserSetting userSetting = null;
            // A null profile maps to user 0, the same id Set uses. Values written before sign-in
            // are therefore read back before sign-in.
            uint userId = _accountManager.UserProfileInfo?.id ?? 0;
            // Any exception from opening the collection or running the query is logged and treated
            // like a missing record, so the caller receives defaultValue.
            try
            {
                var col = _liteDB.GetCollection<UserSetting>();
                var settingId = $"{name}_{userId}";
                userSetting = col.FindOne(x => x.Id == settingId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Get {name}");
            }

            if (userSetting == null)
            {
                returnValue = defaultValue;
            }
            else
            {
                (bool success, T v) = deserialize(userSetting.Value);
                returnValue = v;
                if (!success)
                {
                    _logger.LogError($"Get {name}. Deserialization Error: " + userSetting.Value);
                }
            }
            // Every read is logged, including reads that fell back to the default.
            _logger.LogDebug($"Get {name}. {returnValue}");   
            return returnValue;
        }

        /// <summary>
        /// oldValue appears only in the log line. It is the cached field, meaning the last value
        /// this instance read or wrote, so it can differ from the stored value if another instance
        /// has written since.
        /// </summary>
        private void Set<T>(string name, T oldValue, T newValue, Func<T, string> serialize)
        {
            _logger.LogInfo($"Set {name}. {newValue}({oldValue})");

            uint userId = _accountManager.UserProfileInfo?.id ?? 0;
            try
            {
                var col = _liteDB.GetCollection<UserSetting>();
                // A new record built with the same key makes Upsert replace any existing record
                // for this name and user instead of adding a second one.
                UserSetting userSetting = new UserSetting(userId,
                                                          name,
                                                          serialize(newValue));
                col.Upsert(userSetting);
                // Checkpointing after each write copies the change from LiteDB's log into the data
                // file right away.
                _liteDB.Checkpoint();
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed. The property setter still updates its
                // cached field, but the next read goes back to the store and returns the
                // previously stored value or the default.
                _logger.LogError(ex, $"Set {name}");
            }
        }


        public string LastAvailableVersion
        {
            get
            {
                // The identity lambdas on both sides store and return the string exactly as given.
                _lastAvailableVersion = Get(nameof(LastAvailableVersion), _lastAvailableVersionDefault, s => (true, s));
                return _lastAvailableVersion;
            }
            set
            {
                Set(nameof(LastAvailableVersion), _lastAvailableVersion, value, s => s);
                _lastAvailableVersion = value;
            }
        }

        public Strategy LastAvailableVersionStrategy
        {
            get
            {
                // Enum settings are written with ToString, which produces the member name. They
                // are read with Enum.TryParse, which accepts either a member name or a numeric
                // string, so Strategy stored as its name reads back as the same member.
                _lastAvailableVersionStrategy = Get(nameof(LastAvailableVersionStrategy),
                                                    _lastAvailableVersionStrategyDefault,
                                                    s =>
                                                    {
                                                        var success = Enum.TryParse<Strategy>(s, out var v);
                                                        return (success, v);
                                                    });
                return _lastAvailableVersionStrategy;
            }
            set
            {
                Set(nameof(LastAvailableVersionStrategy),
                    _lastAvailableVersionStrategy,
                    value,
                    s => s.ToString());
                _lastAvailableVersionStrategy = value;
            }
        }
        public PNCFeatureState PNCFeatureState
        {
            get
            {
                // A stored name that no longer matches any PNCFeatureState member fails to parse
                // and reads back as the member numbered 0.
                _pncFeatureState = Get(
                    nameof(PNCFeatureState),
                    _pncFeatureStateDefault,
                    s =>
                    {
                        var success = Enum.TryParse<PNCFeatureState>(s, out var v);
                        return (success, v);
                    });

                return _pncFeatureState;
            }
            set
            {
                Set(
                    nameof(PNCFeatureState),
                    _pncFeatureState,
                    value,
                    s => s.ToString());
                _pncFeatureState = value;
            }
        }

        public MicVolumeMappingType MicVolumeMappingType
        {
            get
            {
                // Unlike the other enum settings, whose defaults come from the application
                // settings, this default is a fixed member set in the constructor.
                _micVolumeMappingType = Get(
                    nameof(MicVolumeMappingType),
                    _micVolumeMappingTypeDefault,
                    s =>
                    {
                        var success = Enum.TryParse<MicVolumeMappingType>(s, out var v);
                        return (success, v);
                    });

                return _micVolumeMappingType;
            }
            set
            {
                Set(
                    nameof(MicVolumeMappingType),
                    _micVolumeMappingType,
                    value,
                    s => s.ToString());
                _micVolumeMappingType = value;
            }
        }

        public HeadsetVcState HeadsetVcState
        {
            get
            {
                // This follows the same name-based round trip as the other enum settings, under
                // its own key.
                _headsetVcState = Get(
                    nameof(HeadsetVcState),
                    _headsetVcStateDefault,
                    s =>
                    {
                        var success = Enum.TryParse<HeadsetVcState>(s, out var v);
                        return (success, v);
                    });

                return _headsetVcState;
            }
            set
            {
                Set(
                    nameof(HeadsetVcState),
                    _headsetVcState,
                    value,
                    s => s.ToString());
                _headsetVcState = value;
            }
        }

        public uint HeadsetVcBannerShowCount
        {
            get
            {
                // Counters are stored as decimal text, so a stored value of 3 reads back as 3.
                // Negative text, or text above uint.MaxValue, fails TryParse and reads back as 0.
                _headsetVcBannerShowCount = Get(
                    nameof(HeadsetVcBannerShowCount),
                    _headsetVcBannerShowCountDefault,
                    s =>
                    {
                        var success = UInt32.TryParse(s, out uint v);
                        return (success, v);
                    });

                return _headsetVcBannerShowCount;
            }
            set
            {
                Set(
                    nameof(HeadsetVcBannerShowCount),
                    _headsetVcBannerShowCount,
                    value,
                    s => s.ToString());
                _headsetVcBannerShowCount = value;
            }
        }

        public UIModelSelStrategy ModelSelStrategy
        {
            get
            {
                // Model selection is stored under the key ModelSelStrategy, which is the property
                // name rather than the enum type's name.
                _modelSelStrategy = Get(
                    nameof(ModelSelStrategy),
                    _modelSelStrategyDefault,
                    s =>
                    {
                        var success = Enum.TryParse<UIModelSelStrategy>(s, out var v);
                        return (success, v);
                    });

                return _modelSelStrategy;
            }
            set
            {
                Set(
                    nameof(ModelSelStrategy),
                    _modelSelStrategy,
                    value,
                    s => s.ToString());
                _modelSelStrategy = value;
            }
        }

        public bool FirstLatestCallSummaryShown
        {
            get
            {
                // Booleans are written as True or False. Boolean.TryParse ignores case, so
                // lowercase text also reads back correctly.
                _firstLatestCallSummaryShown = Get(
                    nameof(FirstLatestCallSummaryShown),
                    _firstLatestCallSummaryShownDefault,
                    s =>
                    {
                        var success = Boolean.TryParse(s, out bool v);
                        return (success, v);
                    });

                return _firstLatestCallSummaryShown;
            }
            set
            {
                Set(
                    nameof(FirstLatestCallSummaryShown),
                    _firstLatestCallSummaryShown,
                    value,
                    s => s.ToString());
                _firstLatestCallSummaryShown = value;
            }
        }

        /// <summary>
        /// A const of a class type can only be null. Passing null options makes System.Text.Json
        /// use its default serializer settings.
        /// </summary>
        private const JsonSerializerOptions DefaultJsonSerializerOptions = null;

        public List<string> HeadsetVcLocalAllowedDevices
        {
            get
            {
                // List settings are stored as JSON arrays, for example ["a","b"]. The stored text
                // null deserializes to a null list, which is returned with a success flag of true.
                _headsetVcLocalAllowedDevices = Get<List<string>>(
                    nameof(HeadsetVcLocalAllowedDevices),
                    _headsetVcLocalAllowedDevicesDefault,
                    s =>
                    {
                        // The serializer is fully qualified because Newtonsoft.Json, also
                        // imported, has its own JsonSerializer type. Malformed JSON makes this
                        // call throw, and since Get calls the lambda outside its try block, the
                        // exception reaches the caller.
                        var v = System.Text.Json.JsonSerializer.Deserialize<List<string>>(s, DefaultJsonSerializerOptions);

                        return (true, v);
                    });

                return _headsetVcLocalAllowedDevices;
            }
            set
            {
                Set(
                    nameof(HeadsetVcLocalAllowedDevices),
                    _headsetVcLocalAllowedDevices,
                    value,
                    s => System.Text.Json.JsonSerializer.Serialize(s, DefaultJsonSerializerOptions));
                _headsetVcLocalAllowedDevices = value;
            }
        }

        public uint HeadsetVcNotificationShowCount
        {
            get
            {
                // Parsed and stored the same way as HeadsetVcBannerShowCount, but under a separate
                // key, so each count is tracked on its own.
                _headsetVcNotificationShowCount = Get(
                    nameof(HeadsetVcNotificationShowCount),
                    _headsetVcNotificationShowCountDefault,
                    s =>
                    {
                        var success = UInt32.TryParse(s, out uint v);
                        return (success, v);
                    });

                return _headsetVcNotificationShowCount;
            }
            set
            {
                Set(
                    nameof(HeadsetVcNotificationShowCount),
                    _headsetVcNotificationShowCount,
                    value,
                    s => s.ToString());
                _headsetVcNotificationShowCount = value;
            }
        }

        public uint UpdateRemindedCount
        {
            get
            {
                // The default comes from UpdateManager rather than from the application settings.
                // Storage follows the same decimal-text round trip as the other counters.
                _updateRemindedCount = Get(
                    nameof(UpdateRemindedCount),
                    _updateRemindedCountDefault,
                    s =>
                    {
                        var success = uint.TryParse(s, out uint v);
                        return (success, v);
                    });

                return _updateRemindedCount;
            }
            set
            {
                Set(nameof(UpdateRemindedCount),
                    _updateRemindedCount,
                    value,
                    s => s.ToString());
                _updateRemindedCount = value;
            }
        }

        public DateTime? UpdatePopupNextShowTime
        {
            get
            {
                // Values are written in the round-trip format "o", which keeps fractional seconds
                // and the offset or Z marker. Reading with RoundtripKind restores the same
                // DateTimeKind.
                _updatePopupNextShowTime = Get(
                    nameof(UpdatePopupNextShowTime),
                    _updatePopupNextShowTimeDefault,
                    s =>
                    {
                        // Setting null stores a record whose Value is null. This branch turns it
                        // back into null rather than attempting a parse.
                        if (s == null)
                        {
                            //not set yet, will be Null
                            return (true, null);
                        }
                        var success = DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime v);
                        // When parsing fails, TryParse leaves v as DateTime.MinValue, so the
                        // property returns MinValue rather than null.
                        DateTime? value = v;
                        return (success, value);
                    });

                return _updatePopupNextShowTime;
            }
            set
            {
                Set(nameof(UpdatePopupNextShowTime),
                    _updatePopupNextShowTime,
                    value,
                    s => s?.ToString("o", CultureInfo.InvariantCulture));
                _updatePopupNextShowTime = value;
            }
        }

        public bool NeverShowUpdatePopup
        {
            get
            {
                // The default comes from the application settings, so a user with no stored record
                // gets whatever value those settings hold.
                _neverShowUpdatePopup = Get(
                    nameof(NeverShowUpdatePopup),
                    _neverShowUpdatePopupDefault,
                    s =>
                    {
                        var success = Boolean.TryParse(s, out bool v);
                        return (success, v);
                    });

                return _neverShowUpdatePopup;
            }
            set
            {
                Set(
                    nameof(NeverShowUpdatePopup),
                    _neverShowUpdatePopup,
                    value,
                    s => s.ToString());
                _neverShowUpdatePopup = value;
            }
        }

        public bool EchoCancellationState
        {
            get
            {
                // The default of true is fixed in code. Storage is the same True/False text round
                // trip as the other booleans.
                _echoCancellationState = Get(
                    nameof(EchoCancellationState),
                    _echoCancellationStateDefault,
                    s =>
                    {
                        var success = Boolean.TryParse(s, out bool v);
                        return (success, v);
                    });

                return _echoCancellationState;
            }
            set
            {
                Set(
                    nameof(EchoCancellationState),
                    _echoCancellationState,
                    value,
                    s => s.ToString());
                _echoCancellationState = value;
            }
        }

        public string HeadsetVcAdminListsLastUpdated
        {
            get
            {
                // Stored as plain text with no parsing. Any string, null included, round-trips
                // unchanged, and the default is an empty string.
                _headsetVcAdminListsLastUpdated = Get(
                    nameof(HeadsetVcAdminListsLastUpdated),
                    _headsetVcAdminListsLastUpdatedDefault,
                    s => (true, s));
                return _headsetVcAdminListsLastUpdated;
            }
            set
            {
                Set(nameof(HeadsetVcAdminListsLastUpdated),
                    _headsetVcAdminListsLastUpdated,
                    value,
                    s => s);
                _headsetVcAdminListsLastUpdated = value;
            }
        }

        public List<string> HeadsetVcAdminAllowedDevices
        {
            get
            {
                // This uses the same JSON storage and null handling as
                // HeadsetVcLocalAllowedDevices, under its own key.
                _headsetVcAdminAllowedDevices = Get<List<string>>(
                    nameof(HeadsetVcAdminAllowedDevices),
                    _headsetVcAdminAllowedDevicesDefault,
                    s =>
                    {
                        var v = System.Text.Json.JsonSerializer.Deserialize<List<string>>(s, DefaultJsonSerializerOptions);

                        return (true, v);
                    });

                return _headsetVcAdminAllowedDevices;
            }
            set
            {
                Set(
                    nameof(HeadsetVcAdminAllowedDevices),
                    _headsetVcAdminAllowedDevices,
                    value,
                    s => System.Text.Json.JsonSerializer.Serialize(s, DefaultJsonSerializerOptions));
                _headsetVcAdminAllowedDevices = value;
            }
        }

        public List<string> HeadsetVcAdminBlockedDevices
        {
            get
            {
                // Each admin list is a separate record, so writing one list leaves the others as
                // they are.
                _headsetVcAdminBlockedDevices = Get<List<string>>(
                    nameof(HeadsetVcAdminBlockedDevices),
                    _headsetVcAdminBlockedDevicesDefault,
                    s =>
                    {
                        var v = System.Text.Json.JsonSerializer.Deserialize<List<string>>(s, DefaultJsonSerializerOptions);

                        return (true, v);
                    });

                return _headsetVcAdminBlockedDevices;
            }
            set
            {
                Set(
                    nameof(HeadsetVcAdminBlockedDevices),
                    _headsetVcAdminBlockedDevices,
                    value,
                    s => System.Text.Json.JsonSerializer.Serialize(s, DefaultJsonSerializerOptions));
                _headsetVcAdminBlockedDevices = value;
            }
        }

        public List<string> HeadsetVcAdminManualDevices
        {
            get
            {
                // Like the other lists, a getter with no stored record returns the shared default
                // instance, and the setter stores the given list reference in the cached field
                // without copying it.
                _headsetVcAdminManualDevices = Get<List<string>>(
                    nameof(HeadsetVcAdminManualDevices),
                    _headsetVcAdminManualDevicesDefault,
                    s =>
                    {
                        var v = System.Text.Json.JsonSerializer.Deserialize<List<string>>(s, DefaultJsonSerializerOptions);

                        return (true, v);
                    });

                return _headsetVcAdminManualDevices;
            }
            set
            {
                Set(
                    nameof(HeadsetVcAdminManualDevices),
                    _headsetVcAdminManualDevices,
                    value,
                    s => System.Text.Json.JsonSerializer.Serialize(s, DefaultJsonSerializerOptions));
                _headsetVcAdminManualDevices = value;
            }
        }
    }
}
