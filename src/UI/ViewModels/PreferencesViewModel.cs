/*
 * Backs the preferences screen through one lazily created instance that mirrors settings held by
 * resolved services and the app settings store: performance mode, headset VC, echo cancellation,
 * mic volume mapping, widget, ultrasound and notifications. The constructor reads the starting
 * values. AttachHandlers subscribes to service events and message-hub messages and fills the
 * per-device switch list, and DeAttachHandlers undoes all of it, so the two are called in pairs.
 * User-facing setters write changes back to their service or saved setting and report analytics,
 * while message handlers mostly write backing fields directly so incoming state is shown without
 * being sent back. The nested BvcDeviceSwitch wraps one device with its own allowed-list toggle,
 * which is gated by a confirmation dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Analytics;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.Services;
using Brirelor.UI.Models;
using Brirelor.UI.Views;
using ILogger = Brirelor.Common.Abstractions.ILogger;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// Change notification comes from BindableBase through RaisePropertyChanged. Each setter here
    /// first compares with the current value and does nothing when they are equal, so no write back
    /// or analytics event follows an unchanged assignment.
    /// </summary>
    public class PreferencesViewModel : BindableBase
    {
        /// <summary>
        /// Read from the stored setting in the constructor and written to the debug log there.
        /// </summary>
        private bool _lockUpMicVolume;
        private bool _allowUltrasoundToPassThrough;
        private bool _allowUltrasoundToPassThroughAvailable;
        /// <summary>
        /// Null means no admin enforcement. A value forces the ultrasound pass-through choice, but
        /// only while the feature is available.
        /// </summary>
        private bool? _allowUltrasoundToPassThroughEnforcement;
        private bool _syncHIDButtons;
        private bool _isHeadsetVcDisabled;
        /// <summary>
        /// Written by the PerformanceMode setter and also directly by the UIModelSelStrategyMessage
        /// handler, which bypasses the setter's checks.
        /// </summary>
        private UIModelSelStrategy _performanceMode;
        private bool _bvcFeatureSwitch;
        /// <summary>
        /// Cached on the first read of RestoreOptimalAudioSettingsCommand. The other commands build
        /// a new RelayCommand on every read.
        /// </summary>
        private RelayCommand _restoreOptimalAudioSettingsCommand;

        private readonly IAssertHelper _assertHelper;
        private readonly IModelSelectionSettingsManager _modelSelectionSettingsManager;
        private readonly IHeadsetListManager _headsetListManager;
        private readonly INotificationsManager _notificationsManager;

        private readonly ILogger _logger = LogWrapper.GetLogger("PreferencesViewModel");
        /// <summary>
        /// Captured from the current WPF application when the instance is built. It moves edits of
        /// the bound device collection and the mic mapping notification onto the UI thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// Resolved from the service container in the constructor. Their events are subscribed only
        /// between AttachHandlers and DeAttachHandlers.
        /// </summary>
        private IWidgetInfo _widgetInfo;
        private IEchoCancellationInfo _echoCancellationInfo;
        private IMicVolumeMappingInfo _micVolumeMappingInfo;
        /// <summary>
        /// Guards AttachHandlers and DeAttachHandlers so that repeated calls neither subscribe
        /// twice nor unsubscribe twice.
        /// </summary>
        private bool _handlersAttached;
        /// <summary>
        /// One shared smokescreen is handed to every BvcDeviceSwitch, so each device's confirmation
        /// dialog raises the same overlay.
        /// </summary>
        public SmokescreenModel Smokescreen { get; } = new SmokescreenModel();
        /// <summary>
        /// Set from MicrophoneDevicesViewModel.Instance in AttachHandlers and kept after
        /// DeAttachHandlers. It stays null until the first attach.
        /// </summary>
        public MicrophoneDevicesViewModel MicDevicesViewModel { get; set; }

        // notifications switches
        private bool _brirelorIsOnSwitch;
        private bool _brirelorIsOffSwitch;
        private bool _callSummarySwitch;
        private bool _freeMinutesExpiredSwitch;
        private bool _freeMinutesRenewedSwitch;
        private bool _micUsedOutsideBrirelorSwitch;
        private bool _micUsedWithoutSpeakerSwitch;

        // notifications availability switches
        private bool _brirelorIsOnAvailable;
        private bool _brirelorIsOffAvailable;
        private bool _callSummaryAvailable;
        private bool _freeMinutesRenewedAvailable;
        private bool _freeMinutesExpiredAvailable;
        private bool _micUsedOutsideBrirelorAvailable;
        private bool _micUsedWithoutSpeakerAvailable;
        /// <summary>
        /// While this is true, the PerformanceMode setter ignores every assignment. See
        /// EnforcePerformanceMode for the order of steps this requires.
        /// </summary>
        private bool _performanceModeEnforced;

        /// <summary>
        /// Private, so the only instance comes from Instance.
        /// </summary>
        private PreferencesViewModel()
        {
            // Any exception from resolving services or reading settings is logged and swallowed.
            // The instance is still created with whichever fields were assigned before the
            // failure.
            try
            {
                _assertHelper = ServiceContainer.Instance.Resolve<IAssertHelper>();
                _modelSelectionSettingsManager = ServiceContainer.Instance.Resolve<IModelSelectionSettingsManager>();
                _notificationsManager = ServiceContainer.Instance.Resolve<INotificationsManager>();
                _headsetListManager = ServiceContainer.Instance.Resolve<IHeadsetListManager>();

                _widgetInfo = ServiceContainer.Instance.Resolve<IWidgetInfo>();
                _echoCancellationInfo = ServiceContainer.Instance.Resolve<IEchoCancellationInfo>();
                _micVolumeMappingInfo = ServiceContainer.Instance.Resolve<IMicVolumeMappingInfo>();

                _isHeadsetVcDisabled = _modelSelectionSettingsManager.IsHeadsetVcDisabled;
                // Only Auto maps to an on switch; any other HeadsetVcState shows as off.
                _bvcFeatureSwitch = _modelSelectionSettingsManager.HeadsetVcState == HeadsetVcState.Auto;
                // Any positive stored value counts as locked, and zero or a negative value counts
                // as unlocked.
                _lockUpMicVolume = Properties.Settings.Default.LockUpVolumeForMic > 0;
                _allowUltrasoundToPassThrough = Properties.Settings.Default.AllowUltrasoundToPassThrough;
                // This goes through the setter, but the value equals the widget service's current
                // one, so nothing is written back and no analytics event is reported.
                ShowWidgetOnCallStart = _widgetInfo.ShowOnCallStart;
                _syncHIDButtons = Properties.Settings.Default.SyncHIDButtons;
                // Created here but filled only by AttachHandlers, so it stays empty until then.
                UnrecognizedBvcDevices = new ObservableCollection<BvcDeviceSwitch>();

                _logger.LogDebug($"HeadsetVcState: {_bvcFeatureSwitch}, LockUpMicVolume: {_lockUpMicVolume}," +
                                 $" ShowWidgetOnCallStart: {ShowWidgetOnCallStart}, SyncHIDButtons: {_syncHIDButtons}" +
                                 $" AllowUltrasoundToPassThrough: {_allowUltrasoundToPassThrough}");
            }
            catch (Exception e)
            {
                _logger.LogError("Error on obtaining preferences from config. {0}", e.Message);
            }
        }

        /// <summary>
        /// Call before the view needs live data; a second call while attached returns at once. All
        /// subscriptions and registrations made here are undone one for one by DeAttachHandlers.
        /// </summary>
        public void AttachHandlers()
        {
            if (_handlersAttached) return;

            // Assigned here rather than in the constructor, and it must be set before
            // CollectBvcDevices, which does nothing while it is null.
            MicDevicesViewModel = MicrophoneDevicesViewModel.Instance;

            MicDevicesViewModel.UnrecognizedBvcDevices.CollectionChanged += OnUnrecognizedBvcDevicesChanged;
            CollectBvcDevices();

            _widgetInfo.FeatureAvailabilityChanged += WidgetFeatureAvailabilityChanged;
            _echoCancellationInfo.AvailabilityChanged += EchoCancellationAvailabilityChanged;
            _echoCancellationInfo.UserChoiceStateReloaded += EchoCancellationUserChoiceStateReloaded;
            _echoCancellationInfo.AdminEnforcedStateChanged += EchoCancellationAdminEnforcedStateChanged;
            _micVolumeMappingInfo.MicVolumeMappingTypeReloaded += MicVolumeMappingInfo_MicVolumeMappingTypeReloaded;

            // Writes the field directly instead of using the PerformanceMode setter. An incoming
            // strategy is therefore shown even while enforced, and it is neither written back to
            // the settings manager nor reported to analytics.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, UIModelSelStrategyMessage>(this,
                (r, e) =>
                {
                    _performanceMode = e.UIModelSelStrategy;
                    RaisePropertyChanged(nameof(PerformanceMode));
                });

            // Same direct write as above: Auto shows as on and any other state as off, with no
            // write back to the settings manager and no analytics event.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, HeadsetVcStateMessage>(this,
                (r, e) =>
                {
                    _bvcFeatureSwitch = e.HeadsetVcState == HeadsetVcState.Auto;
                    RaisePropertyChanged(nameof(BvcFeatureSwitch));
                });

            // Uses the property setter, which only raises a change when the value differs and
            // writes nothing back.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, HeadsetVcAvailabilityMessage>(this,
                (r, e) =>
                {
                    IsHeadsetVcDisabled = e.IsDisabled;
                });

            // Acts only when the enforcement flag actually flips. Enforcing pins the mode to
            // LowPower, and lifting enforcement returns the mode to Auto. Example: with the flag
            // false, a message carrying true runs EnforcePerformanceMode(LowPower), and a second
            // identical message is ignored.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, PerformanceModeEnforcementChanged>(this,
                (r, e) =>
                {
                    if (PerformanceModeEnforced != e.Enforced)
                    {
                        if (e.Enforced) { EnforcePerformanceMode(UIModelSelStrategy.LowPower); }
                        else { RemovePerformanceModeEnforcement(); }
                    }
                });

            // Replaces the whole notification section state with the contents of the message.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, NotificationsFamiliesStatesMessage>(this,
                (r, e) => { HandleNotificationsFamiliesStatesMessage(e); });

            // Turns one family off through its switch setter, which also updates the notifications
            // manager.
            DataModelFactory.MessageHub.Register<PreferencesViewModel, DisableNotificationsFamilyMessage>(this,
                (r, e) => { HandleDisableNotificationsFamilyMessage(e); });

            _handlersAttached = true;
        }

        /// <summary>
        /// Mirror of AttachHandlers; it returns at once if nothing is attached. Clearing the local
        /// device list lets the next AttachHandlers rebuild it from the microphone view model
        /// without stale entries.
        /// </summary>
        public void DeAttachHandlers()
        {
            if (!_handlersAttached)
                return;

            MicDevicesViewModel.UnrecognizedBvcDevices.CollectionChanged -= OnUnrecognizedBvcDevicesChanged;

            _widgetInfo.FeatureAvailabilityChanged -= WidgetFeatureAvailabilityChanged;
            _echoCancellationInfo.AvailabilityChanged -= EchoCancellationAvailabilityChanged;
            _echoCancellationInfo.UserChoiceStateReloaded -= EchoCancellationUserChoiceStateReloaded;
            _echoCancellationInfo.AdminEnforcedStateChanged -= EchoCancellationAdminEnforcedStateChanged;
            _micVolumeMappingInfo.MicVolumeMappingTypeReloaded -= MicVolumeMappingInfo_MicVolumeMappingTypeReloaded;

            // Unregisters this recipient by message type, covering the six types registered in
            // AttachHandlers.
            DataModelFactory.MessageHub.UnRegister<UIModelSelStrategyMessage>(this);
            DataModelFactory.MessageHub.UnRegister<HeadsetVcStateMessage>(this);
            DataModelFactory.MessageHub.UnRegister<HeadsetVcAvailabilityMessage>(this);
            DataModelFactory.MessageHub.UnRegister<NotificationsFamiliesStatesMessage>(this);
            DataModelFactory.MessageHub.UnRegister<DisableNotificationsFamilyMessage>(this);
            DataModelFactory.MessageHub.UnRegister<PerformanceModeEnforcementChanged>(this);

            UnrecognizedBvcDevices.Clear();
            _handlersAttached = false;
        }

        /// <summary>
        /// In this class it is set only by EnforcePerformanceMode and
        /// RemovePerformanceModeEnforcement. While it is true, user changes to PerformanceMode are
        /// blocked.
        /// </summary>
        public bool PerformanceModeEnforced
        {
            get { return _performanceModeEnforced; }
            set
            {
                if (_performanceModeEnforced != value)
                {
                    _performanceModeEnforced = value;
                    RaisePropertyChanged(nameof(PerformanceModeEnforced));
                }
            }
        }

        /// <summary>
        /// Served straight from the mic volume mapping service, so the list and its contents are
        /// owned there.
        /// </summary>
        public ObservableCollection<MicVolumeMappingOption> MicVolumeMappingOptions
        {
            get { return _micVolumeMappingInfo.Options; }
        }

        /// <summary>
        /// The service holds the selection. A user change is reported to analytics with the label
        /// of the new option's type. Restores and reloads bypass this setter and raise the change
        /// notification themselves.
        /// </summary>
        public MicVolumeMappingOption SelectedMicVolumeMappingOption
        {
            get { return _micVolumeMappingInfo.SelectedOption; }
            set
            {
                if (_micVolumeMappingInfo.SelectedOption != value)
                {
                    _micVolumeMappingInfo.SelectedOption = value;
                    RaisePropertyChanged(nameof(SelectedMicVolumeMappingOption));
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesLockMicLevel(
                        AnalyticsHelper.MicVolumeMappingTypeToAnalyticsLabel(_micVolumeMappingInfo.SelectedOption.Type)));
                }
            }
        }

        /// <summary>
        /// Updated from HeadsetVcAvailabilityMessage. It only notifies the view and writes nothing
        /// back.
        /// </summary>
        public bool IsHeadsetVcDisabled
        {
            get { return _isHeadsetVcDisabled; }
            set
            {
                if (_isHeadsetVcDisabled != value)
                {
                    _isHeadsetVcDisabled = value;
                    RaisePropertyChanged(nameof(IsHeadsetVcDisabled));
                }
            }
        }

        /// <summary>
        /// The user-facing headset VC switch maps on to Auto and off to Off. Example: setting it to
        /// false reports the Off label, then sets the settings manager to Off, then notifies the
        /// view.
        /// </summary>
        public bool BvcFeatureSwitch
        {
            get { return _bvcFeatureSwitch; }
            set
            {
                if (_bvcFeatureSwitch != value)
                {
                    _bvcFeatureSwitch = value;
                    var headsetVcState = _bvcFeatureSwitch
                        ? HeadsetVcState.Auto
                        : HeadsetVcState.Off;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesVcState(
                        AnalyticsHelper.HeadsetVcStateToAnalyticsLabel(headsetVcState)));
                    // Analytics is reported before the new state is handed to the settings
                    // manager.
                    _modelSelectionSettingsManager.HeadsetVcState = headsetVcState;
                    RaisePropertyChanged(nameof(BvcFeatureSwitch));
                }
            }
        }

        /// <summary>
        /// Shows the user's choice while no admin state is enforced, and the enforced value
        /// otherwise. The setter compares against and writes only the user's choice, so under
        /// enforcement the displayed value stays the enforced one.
        /// </summary>
        public bool EchoCancellationSwitch
        {
            get { return EchoCancellationSwitchEnabled ? _echoCancellationInfo.UserChoiceState : _echoCancellationInfo.AdminEnforcedState.Value; }
            set
            {
                if (_echoCancellationInfo.UserChoiceState != value)
                {
                    _echoCancellationInfo.UserChoiceState = value;
                    RaisePropertyChanged(nameof(EchoCancellationSwitch));
                }
            }
        }

        /// <summary>
        /// False whenever the service reports an admin-enforced state, which also switches the
        /// getter above to that state.
        /// </summary>
        public bool EchoCancellationSwitchEnabled
        {
            get
            {
                return !_echoCancellationInfo.AdminEnforcedState.HasValue;
            }
        }

        /// <summary>
        /// The bound per-device switch list. The collection handler edits it on the UI dispatcher,
        /// while CollectBvcDevices and DeAttachHandlers edit it directly.
        /// </summary>
        public ObservableCollection<BvcDeviceSwitch> UnrecognizedBvcDevices { get; private set; }

        /// <summary>
        /// Resolves the account manager on every read. It is true only for a logged-in user with at
        /// least one meeting family or free-plan family available, and it is raised explicitly at
        /// the end of HandleNotificationsFamiliesStatesMessage.
        /// </summary>
        public bool NotificationsSectionAvailable
        {
            get
            {
                var accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
                return accountManager.IsLoggedIn && (MeetingNotificationsGroupAvailable || FreePlanSubscriptionGroupAvailable);
            }
        }

        /// <summary>
        /// True when any of the five meeting-related families is available.
        /// </summary>
        public bool MeetingNotificationsGroupAvailable
        {
            get { return _brirelorIsOnAvailable || _brirelorIsOffAvailable || _callSummaryAvailable || _micUsedOutsideBrirelorAvailable || _micUsedWithoutSpeakerAvailable; }
        }

        /// <summary>
        /// True when either of the two free-minutes families is available.
        /// </summary>
        public bool FreePlanSubscriptionGroupAvailable
        {
            get { return _freeMinutesExpiredAvailable || _freeMinutesRenewedAvailable; }
        }

        /// <summary>
        /// Each real change is saved right away to the app settings under this property's name.
        /// Callers report analytics; this setter does not.
        /// </summary>
        public bool AllowUltrasoundToPassThrough
        {
            get { return _allowUltrasoundToPassThrough; }
            set
            {
                if (_allowUltrasoundToPassThrough != value)
                {
                    _allowUltrasoundToPassThrough = value;
                    RaisePropertyChanged(nameof(AllowUltrasoundToPassThrough));
                    Properties.Settings.Default.AllowUltrasoundToPassThrough = value;
                    AppConfigHelper.SettingsDefaultSave(nameof( AllowUltrasoundToPassThrough));
                }
            }
        }

        /// <summary>
        /// Turning availability off forces pass-through off too, and that saves false to the
        /// settings. Turning availability on leaves the current choice alone.
        /// </summary>
        public bool AllowUltrasoundToPassThroughAvailable
        {
            get { return _allowUltrasoundToPassThroughAvailable; }
            set
            {
                if (_allowUltrasoundToPassThroughAvailable != value)
                {
                    _allowUltrasoundToPassThroughAvailable = value;
                    RaisePropertyChanged(nameof(AllowUltrasoundToPassThroughAvailable));
                    if (!_allowUltrasoundToPassThroughAvailable)
                    {
                        //When AllowUltrasoundToPassThroughAvailable became false, the allow ultrasound button shouldn't be enabled.
                        AllowUltrasoundToPassThrough = false;
                    }
                }
            }
        }

        /// <summary>
        /// Applies an enforced value only while the feature is available, saving it through
        /// AllowUltrasoundToPassThrough and reporting it with the admin label. Example: while
        /// available, a value of true makes pass-through true. Setting it back to null later undoes
        /// nothing, so the last value stays.
        /// </summary>
        public bool? AllowUltrasoundToPassThroughEnforcement
        {
            get { return _allowUltrasoundToPassThroughEnforcement; }
            set
            {
                if (_allowUltrasoundToPassThroughEnforcement != value)
                {
                    _allowUltrasoundToPassThroughEnforcement = value;
                    if (AllowUltrasoundToPassThroughEnforcement.HasValue && AllowUltrasoundToPassThroughAvailable)
                    {
                        AllowUltrasoundToPassThrough = AllowUltrasoundToPassThroughEnforcement.Value;
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesUltrasound(AllowUltrasoundToPassThrough,"admin"));
                    }
                }
            }
        }

        /// <summary>
        /// The availability setters below share one pattern: store, then notify, with no write
        /// back. HandleNotificationsFamiliesStatesMessage writes their fields directly instead.
        /// </summary>
        public bool BrirelorIsOnAvailable
        {
            get { return _brirelorIsOnAvailable; }
            set
            {
                if (_brirelorIsOnAvailable != value)
                {
                    _brirelorIsOnAvailable = value;
                    RaisePropertyChanged(nameof(BrirelorIsOnAvailable));
                }
            }
        }

        public bool BrirelorIsOffAvailable
        {
            get { return _brirelorIsOffAvailable; }
            set
            {
                if (_brirelorIsOffAvailable != value)
                {
                    _brirelorIsOffAvailable = value;
                    RaisePropertyChanged(nameof(BrirelorIsOffAvailable));
                }
            }
        }

        public bool CallSummaryAvailable
        {
            get { return _callSummaryAvailable; }
            set
            {
                if (_callSummaryAvailable != value)
                {
                    _callSummaryAvailable = value;
                    RaisePropertyChanged(nameof(CallSummaryAvailable));
                }
            }
        }

        public bool FreeMinutesExpiredAvailable
        {
            get { return _freeMinutesExpiredAvailable; }
            set
            {
                if (_freeMinutesExpiredAvailable != value)
                {
                    _freeMinutesExpiredAvailable = value;
                    RaisePropertyChanged(nameof(FreeMinutesExpiredAvailable));
                }
            }
        }

        public bool FreeMinutesRenewedAvailable
        {
            get { return _freeMinutesRenewedAvailable; }
            set
            {
                if (_freeMinutesRenewedAvailable != value)
                {
                    _freeMinutesRenewedAvailable = value;
                    RaisePropertyChanged(nameof(FreeMinutesRenewedAvailable));
                }
            }
        }

        public bool MicUsedOutsideBrirelorAvailable
        {
            get { return _micUsedOutsideBrirelorAvailable; }
            set
            {
                if (_micUsedOutsideBrirelorAvailable != value)
                {
                    _micUsedOutsideBrirelorAvailable = value;
                    RaisePropertyChanged(nameof(MicUsedOutsideBrirelorAvailable));
                }
            }
        }

        public bool MicUsedWithoutSpeakerAvailable
        {
            get { return _micUsedWithoutSpeakerAvailable; }
            set
            {
                if (_micUsedWithoutSpeakerAvailable != value)
                {
                    _micUsedWithoutSpeakerAvailable = value;
                    RaisePropertyChanged(nameof(MicUsedWithoutSpeakerAvailable));
                }
            }
        }

        /// <summary>
        /// The switch setters below share one pattern: store the new value, pass it to the
        /// notifications manager for its family, then notify. Message-driven refreshes write the
        /// fields directly and so skip the manager call.
        /// </summary>
        public bool BrirelorIsOnSwitch
        {
            get { return _brirelorIsOnSwitch; }
            set
            {
                if (_brirelorIsOnSwitch != value)
                {
                    _brirelorIsOnSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.BrirelorIsOn,
                        _brirelorIsOnSwitch);
                    RaisePropertyChanged(nameof(BrirelorIsOnSwitch));
                }
            }
        }

        public bool BrirelorIsOffSwitch
        {
            get { return _brirelorIsOffSwitch; }
            set
            {
                if (_brirelorIsOffSwitch != value)
                {
                    _brirelorIsOffSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.BrirelorIsOff,
                        _brirelorIsOffSwitch);
                    RaisePropertyChanged(nameof(BrirelorIsOffSwitch));
                }
            }
        }

        public bool CallSummarySwitch
        {
            get { return _callSummarySwitch; }
            set
            {
                if (_callSummarySwitch != value)
                {
                    _callSummarySwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.CallSummary,
                        _callSummarySwitch);
                    RaisePropertyChanged(nameof(CallSummarySwitch));
                }
            }
        }

        public bool FreeMinutesExpiredSwitch
        {
            get { return _freeMinutesExpiredSwitch; }
            set
            {
                if (_freeMinutesExpiredSwitch != value)
                {
                    _freeMinutesExpiredSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.FreeMinutesExpired,
                        _freeMinutesExpiredSwitch);
                    RaisePropertyChanged(nameof(FreeMinutesExpiredSwitch));
                }
            }
        }

        public bool FreeMinutesRenewedSwitch
        {
            get { return _freeMinutesRenewedSwitch; }
            set
            {
                if (_freeMinutesRenewedSwitch != value)
                {
                    _freeMinutesRenewedSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.FreeMinutesRenewed,
                        _freeMinutesRenewedSwitch);
                    RaisePropertyChanged(nameof(FreeMinutesRenewedSwitch));
                }
            }
        }

        public bool MicUsedOutsideBrirelorSwitch
        {
            get { return _micUsedOutsideBrirelorSwitch; }
            set
            {
                if (_micUsedOutsideBrirelorSwitch != value)
                {
                    _micUsedOutsideBrirelorSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.MicUsedOutsideBrirelor,
                        _micUsedOutsideBrirelorSwitch);
                    RaisePropertyChanged(nameof(MicUsedOutsideBrirelorSwitch));
                }
            }
        }

        public bool MicUsedWithoutSpeakerSwitch
        {
            get { return _micUsedWithoutSpeakerSwitch; }
            set
            {
                if (_micUsedWithoutSpeakerSwitch != value)
                {
                    _micUsedWithoutSpeakerSwitch = value;
                    _notificationsManager.ChangeNotificationsFamilySetting(NotificationsFamilyType.MicUsedWithoutSpeaker,
                        _micUsedWithoutSpeakerSwitch);
                    RaisePropertyChanged(nameof(MicUsedWithoutSpeakerSwitch));
                }
            }
        }

        /// <summary>
        /// Order matters here. The mode is set while enforcement is still off, because the
        /// PerformanceMode setter ignores assignments once PerformanceModeEnforced is true. If
        /// enforcement is already on when this is called, the new strategy is not applied.
        /// </summary>
        public void EnforcePerformanceMode(UIModelSelStrategy strategy)
        {
            PerformanceMode = strategy;
            PerformanceModeEnforced = true;
        }

        /// <summary>
        /// Runs in the reverse order to EnforcePerformanceMode. The flag is cleared first so the
        /// Auto assignment gets through, which writes Auto to the settings manager and reports it
        /// when the mode was not already Auto.
        /// </summary>
        public void RemovePerformanceModeEnforcement()
        {
            PerformanceModeEnforced = false;
            PerformanceMode = UIModelSelStrategy.Auto;
        }

        /// <summary>
        /// A user change is stored, notified, written to the settings manager and reported by the
        /// strategy's name. Example: from Auto and not enforced, setting LowPower writes LowPower;
        /// the same assignment while enforced changes nothing.
        /// </summary>
        public UIModelSelStrategy PerformanceMode
        {
            get { return _performanceMode; }
            set
            {
                // return if
                // value has not changed or enforced
                if (_performanceMode == value || PerformanceModeEnforced)
                    return;
                _performanceMode = value;
                RaisePropertyChanged(nameof(PerformanceMode));
                _modelSelectionSettingsManager.UIModelSelStrategy = value;
                AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNoiseRemovalMode(value.ToString()));
            }
        }

        /// <summary>
        /// Backed by the widget service. The setter writes there and reports the new value to
        /// analytics.
        /// </summary>
        public bool ShowWidgetOnCallStart
        {
            get { return _widgetInfo.ShowOnCallStart; }
            set
            {
                if (_widgetInfo.ShowOnCallStart != value)
                {
                    _widgetInfo.ShowOnCallStart = value;
                    RaisePropertyChanged(nameof(ShowWidgetOnCallStart));
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesWidgetAutoStart(value));
                }
            }
        }

        /// <summary>
        /// Read-only and refreshed through WidgetFeatureAvailabilityChanged.
        /// </summary>
        public bool WidgetFeatureAvailable
        {
            get { return _widgetInfo.FeatureAvailable; }
        }

        public bool EchoCancellationAvailable
        {
            get { return _echoCancellationInfo.Availability; }
        }

        /// <summary>
        /// Built once and cached. The steps run in this order: mode to Auto (ignored while
        /// enforced), mic mapping to its default, echo cancellation on when allowed, ultrasound off
        /// unless admin-enforced, then headset VC defaults.
        /// </summary>
        public ICommand RestoreOptimalAudioSettingsCommand
        {
            get
            {
                return _restoreOptimalAudioSettingsCommand ?? (_restoreOptimalAudioSettingsCommand = new RelayCommand(
                    param =>
                    {
                        _logger.LogInfo("Audio Settings restored to optimals");
                        PerformanceMode = UIModelSelStrategy.Auto;
                        RestoreMicVolumeMappingOption();
                        RestoreEchoCancellationSwitch();
                        if (!AllowUltrasoundToPassThroughEnforcement.HasValue)
                        {
                            // The analytics event is sent only when pass-through was on, so
                            // turning off an already-off setting reports nothing.
                            if (AllowUltrasoundToPassThrough)
                            {
                                AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesUltrasound(false, "user"));
                            }
                            AllowUltrasoundToPassThrough = false;
                        }
                        RestoreHeadsetVcDefaults();
                    }));
            }
        }

        /// <summary>
        /// Prefers the Proxy option and falls back to OptimalLevel. If neither exists,
        /// FirstOrDefault yields null and that is what gets stored. It writes the service directly
        /// rather than through the property, so no analytics event is sent, and it raises the
        /// change itself.
        /// </summary>
        private void RestoreMicVolumeMappingOption()
        {
            var proxyOption = MicVolumeMappingOptions.FirstOrDefault(o => o.Type == MicVolumeMappingType.Proxy);
            if (proxyOption != null)
            {
                _micVolumeMappingInfo.SelectedOption = proxyOption;
            }
            else
            {
                _micVolumeMappingInfo.SelectedOption = MicVolumeMappingOptions.FirstOrDefault(o => o.Type == MicVolumeMappingType.OptimalLevel);
            }
            RaisePropertyChanged(nameof(SelectedMicVolumeMappingOption));
        }

        /// <summary>
        /// Does nothing when echo cancellation is unavailable or admin-enforced. Otherwise the
        /// setter turns the user's choice on if it is off.
        /// </summary>
        private void RestoreEchoCancellationSwitch()
        {
            //when the echo cancellation button is enabled the state should be True
            if (EchoCancellationAvailable && EchoCancellationSwitchEnabled)
                EchoCancellationSwitch = true;
        }

        /// <summary>
        /// A new command object is built on each read. The toggle reads the displayed value, which
        /// under admin enforcement is the enforced one, and analytics gets the value read back
        /// after the change.
        /// </summary>
        public ICommand EchoCancellationSwitchCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        _logger.LogInfo("Echo cancellation switch clicked.");
                        EchoCancellationSwitch = !EchoCancellationSwitch;
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesEchoCancellation(EchoCancellationSwitch));
                    });
            }
        }

        /// <summary>
        /// Opens the general voice quality help page for the name of the current UI culture, then
        /// reports the click.
        /// </summary>
        public ICommand PerformanceModeLearnMoreCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        _logger.LogInfo("Performance mode \"Learn more\" clicked.");
                        Brirelor.UI.Views.Helpers.OpenUrl(Shared.Helpers.UrlProvider.GetVoiceQualityLearnMoreUrl("general", TranslationSourceViewModel.Instance.SelectedCulture.Name));
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PerformanceModeLearnMoreClickEvent());
                    });
            }
        }

        /// <summary>
        /// Opens the headset VC help page and reports the click with the preferences source.
        /// </summary>
        public ICommand VcLearnMoreCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        _logger.LogInfo("Voice Cancellation \"Learn more\" clicked.");
                        Brirelor.UI.Views.Helpers.OpenUrl(Shared.Helpers.UrlProvider.GetHeadsetVcLearnMoreUrl);
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.HeadsetVcLearnMoreClickEvent(Shared.Analytics.HeadsetVcLearnMoreClickSource.Preferences));
                    });
            }
        }

        /// <summary>
        /// Opens the mic volume mapping help page and reports the click.
        /// </summary>
        public ICommand MicVolumeMappingLearnMoreCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        _logger.LogInfo("Mic volume mapping \"Learn more\" clicked.");
                        Brirelor.UI.Views.Helpers.OpenUrl(Shared.Helpers.UrlProvider.GetMicVolumeMappingLearnMoreUrl);
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.LockMicLearnMoreClickEvent());
                    });
            }
        }

        /// <summary>
        /// Each notification command from here on toggles its switch through the property setter,
        /// which updates the notifications manager. It then reports the family label with the new
        /// field value.
        /// </summary>
        public ICommand BrirelorIsOnSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    BrirelorIsOnSwitch = !BrirelorIsOnSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(
                        AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(NotificationsFamilyType.BrirelorIsOn), _brirelorIsOnSwitch));
                });
            }
        }

        public ICommand BrirelorIsOffSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    BrirelorIsOffSwitch = !BrirelorIsOffSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(NotificationsFamilyType.BrirelorIsOff), _brirelorIsOffSwitch));
                });
            }
        }

        public ICommand CallSummarySwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    CallSummarySwitch = !CallSummarySwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(Brirelor.Models.Notification.NotificationsFamilyType.CallSummary), _callSummarySwitch));
                });
            }
        }

        public ICommand FreeMinutesExpiredSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    FreeMinutesExpiredSwitch = !FreeMinutesExpiredSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(Brirelor.Models.Notification.NotificationsFamilyType.FreeMinutesExpired), _freeMinutesExpiredSwitch));
                });
            }
        }

        public ICommand FreeMinutesRenewedSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    FreeMinutesRenewedSwitch = !FreeMinutesRenewedSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(Brirelor.Models.Notification.NotificationsFamilyType.FreeMinutesRenewed), _freeMinutesRenewedSwitch));
                });
            }
        }

        public ICommand MicUsedOutsideBrirelorSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    MicUsedOutsideBrirelorSwitch = !MicUsedOutsideBrirelorSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(Brirelor.Models.Notification.NotificationsFamilyType.MicUsedOutsideBrirelor), _micUsedOutsideBrirelorSwitch));
                });
            }
        }

        public ICommand MicUsedWithoutSpeakerSwitchCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    MicUsedWithoutSpeakerSwitch = !MicUsedWithoutSpeakerSwitch;
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesNotificationsSection(AnalyticsHelper.NotificationsFamilyTypeToAnalyticsLabel(Brirelor.Models.Notification.NotificationsFamilyType.MicUsedWithoutSpeaker), _micUsedWithoutSpeakerSwitch));
                });
            }
        }

        /// <summary>
        /// Changes nothing itself. It reports the current AllowUltrasoundToPassThrough value with
        /// the user label.
        /// </summary>
        public ICommand AllowUltrasoundToPassThroughCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.PreferencesUltrasound(AllowUltrasoundToPassThrough, "user"));
                    });
            }
        }

        /// <summary>
        /// Keeps the local switch list in step with the microphone view model's list of
        /// unrecognized devices. Only the first item of an Add or Remove is handled, matched by
        /// device Id. Replace and Move are ignored, and Reset clears the local list. Lookups run on
        /// the calling thread, while list edits go through the synchronous dispatcher Invoke so the
        /// bound collection changes only on the UI thread.
        /// </summary>
        private void OnUnrecognizedBvcDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var deviceViewModel = (DeviceViewModel)e.NewItems[0];
                        // An Add carrying a null item is skipped.
                        if (deviceViewModel == null) break;

                        // A device already present by Id is logged and not added a second time.
                        var found = UnrecognizedBvcDevices.FirstOrDefault(itm =>
                            string.Compare(itm.DeviceViewModel.Id, deviceViewModel.Id) == 0);
                        if (found != null)
                        {
                            _logger.LogWarning("OnUnrecognizedBvcDevicesChanged: the device: " + found.DeviceViewModel.Id + " already exist in list.");
                            break;
                        }

                        _dispatcher.Invoke(() =>
                        {
                            UnrecognizedBvcDevices.Add(new BvcDeviceSwitch(deviceViewModel, Smokescreen, _headsetListManager));
                        });
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        var deviceViewModel = (DeviceViewModel)e.OldItems[0];
                        // A device missing from the local list is only logged.
                        var found = UnrecognizedBvcDevices.FirstOrDefault(itm =>
                            string.Compare(itm.DeviceViewModel.Id, deviceViewModel.Id) == 0);
                        if (found == null)
                        {
                            _logger.LogWarning("OnUnrecognizedBvcDevicesChanged: the device: " + deviceViewModel?.Id + " not found.");
                            break;
                        }

                        _dispatcher.Invoke(() =>
                        {
                            UnrecognizedBvcDevices.Remove(found);

                        });
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                // Reset clears the list without re-reading the source list. Devices still present
                // afterwards come back only on their next Add or on a later attach.
                case NotifyCollectionChangedAction.Reset:
                    {
                        _dispatcher.Invoke(() =>
                        {
                            UnrecognizedBvcDevices.Clear();
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies every device currently listed into new switches. No duplicate check is made here,
        /// so this relies on the local list being empty, as it is after construction or after
        /// DeAttachHandlers.
        /// </summary>
        private void CollectBvcDevices()
        {
            if (MicDevicesViewModel != null)
                foreach (var devViewModel in MicDevicesViewModel.UnrecognizedBvcDevices)
                {
                    UnrecognizedBvcDevices.Add(new BvcDeviceSwitch(devViewModel, Smokescreen, _headsetListManager));
                }
        }

        /// <summary>
        /// Setting a switch to false through its setter calls the notifications manager only if the
        /// switch was on. A family type not listed here is ignored.
        /// </summary>
        private void HandleDisableNotificationsFamilyMessage(DisableNotificationsFamilyMessage e)
        {
            switch (e.FamilyType)
            {
                case NotificationsFamilyType.BrirelorIsOn:
                    BrirelorIsOnSwitch = false;
                    break;

                case NotificationsFamilyType.BrirelorIsOff:
                    BrirelorIsOffSwitch = false;
                    break;

                case NotificationsFamilyType.CallSummary:
                    CallSummarySwitch = false;
                    break;

                case NotificationsFamilyType.FreeMinutesExpired:
                    FreeMinutesExpiredSwitch = false;
                    break;

                case NotificationsFamilyType.FreeMinutesRenewed:
                    FreeMinutesRenewedSwitch = false;
                    break;

                case NotificationsFamilyType.MicUsedOutsideBrirelor:
                    MicUsedOutsideBrirelorSwitch = false;
                    break;

                case NotificationsFamilyType.MicUsedWithoutSpeaker:
                    MicUsedWithoutSpeakerSwitch = false;
                    break;
            }
        }

        /// <summary>
        /// Everything is reset to off and unavailable first, so a family missing from the message
        /// ends up hidden and off. Fields are written directly, so nothing is sent back to the
        /// notifications manager, and every switch and availability property plus
        /// NotificationsSectionAvailable is raised afterwards. Example: a list holding only
        /// CallSummary, available and enabled, leaves the meeting group available, the free-plan
        /// group unavailable, and the section shown for a logged-in user.
        /// </summary>
        private void HandleNotificationsFamiliesStatesMessage(NotificationsFamiliesStatesMessage e)
        {
            ResetNotificationSectionStates();
            foreach (NotificationsFamiliesStatesMessage.NotificationsFamilyState notificationsFamilyState in e
                .NotificationsFamilyStateList)
                switch (notificationsFamilyState.FamilyType)
                {
                    case NotificationsFamilyType.BrirelorIsOn:
                        _brirelorIsOnAvailable = notificationsFamilyState.IsAvailable;
                        _brirelorIsOnSwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.BrirelorIsOff:
                        _brirelorIsOffAvailable = notificationsFamilyState.IsAvailable;
                        _brirelorIsOffSwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.CallSummary:
                        _callSummaryAvailable = notificationsFamilyState.IsAvailable;
                        _callSummarySwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.FreeMinutesExpired:
                        _freeMinutesExpiredAvailable = notificationsFamilyState.IsAvailable;
                        _freeMinutesExpiredSwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.FreeMinutesRenewed:
                        _freeMinutesRenewedAvailable = notificationsFamilyState.IsAvailable;
                        _freeMinutesRenewedSwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.MicUsedOutsideBrirelor:
                        _micUsedOutsideBrirelorAvailable = notificationsFamilyState.IsAvailable;
                        _micUsedOutsideBrirelorSwitch = notificationsFamilyState.IsEnabled;
                        break;

                    case NotificationsFamilyType.MicUsedWithoutSpeaker:
                        _micUsedWithoutSpeakerAvailable = notificationsFamilyState.IsAvailable;
                        _micUsedWithoutSpeakerSwitch = notificationsFamilyState.IsEnabled;
                        break;
                }

            RaisePropertyChanged(nameof(BrirelorIsOnSwitch));
            RaisePropertyChanged(nameof(BrirelorIsOffSwitch));
            RaisePropertyChanged(nameof(CallSummarySwitch));
            RaisePropertyChanged(nameof(FreeMinutesExpiredSwitch));
            RaisePropertyChanged(nameof(FreeMinutesRenewedSwitch));
            RaisePropertyChanged(nameof(MicUsedOutsideBrirelorSwitch));
            RaisePropertyChanged(nameof(MicUsedWithoutSpeakerSwitch));

            RaisePropertyChanged(nameof(BrirelorIsOnAvailable));
            RaisePropertyChanged(nameof(BrirelorIsOffAvailable));
            RaisePropertyChanged(nameof(CallSummaryAvailable));
            RaisePropertyChanged(nameof(FreeMinutesExpiredAvailable));
            RaisePropertyChanged(nameof(FreeMinutesRenewedAvailable));
            RaisePropertyChanged(nameof(MicUsedOutsideBrirelorAvailable));
            RaisePropertyChanged(nameof(MicUsedWithoutSpeakerAvailable));
            RaisePropertyChanged(nameof(NotificationsSectionAvailable));
        }

        /// <summary>
        /// Touches fields only; callers raise the change notifications.
        /// </summary>
        private void ResetNotificationSectionStates()
        {
            _brirelorIsOnSwitch = false;
            _brirelorIsOffSwitch = false;
            _callSummarySwitch = false;
            _freeMinutesExpiredSwitch = false;
            _freeMinutesRenewedSwitch = false;
            _micUsedOutsideBrirelorSwitch = false;
            _micUsedWithoutSpeakerSwitch = false;
            _brirelorIsOnAvailable = false;
            _brirelorIsOffAvailable = false;
            _callSummaryAvailable = false;
            _freeMinutesExpiredAvailable = false;
            _freeMinutesRenewedAvailable = false;
            _micUsedOutsideBrirelorAvailable = false;
            _micUsedWithoutSpeakerAvailable = false;
        }

        /// <summary>
        /// Puts headset VC back to Auto by writing the field and the settings manager directly, so
        /// unlike the BvcFeatureSwitch setter no analytics event is sent. The local allowed list is
        /// cleared once. Each device switch is then reset without going through its setter, so no
        /// dialog, per-device manager call or analytics event follows.
        /// </summary>
        private void RestoreHeadsetVcDefaults()
        {
            _bvcFeatureSwitch = true;
            _modelSelectionSettingsManager.HeadsetVcState = HeadsetVcState.Auto;
            RaisePropertyChanged(nameof(BvcFeatureSwitch));

            // restore to default allowed BVC devices.
            _headsetListManager.ClearLocalAllowedDevices();
            foreach (var bvcDevice in UnrecognizedBvcDevices)
            {
                bvcDevice.ResetBvcActivationSwitch();
            }
        }

        /// <summary>
        /// This handler and the next two only re-raise the matching properties, whose getters read
        /// straight from the services.
        /// </summary>
        private void WidgetFeatureAvailabilityChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(WidgetFeatureAvailable));
        }

        private void EchoCancellationAvailabilityChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(EchoCancellationAvailable));
        }

        private void EchoCancellationUserChoiceStateReloaded(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(EchoCancellationSwitch));
        }

        /// <summary>
        /// Both properties depend on the admin state: the enabled flag directly, and the switch's
        /// getter through that flag.
        /// </summary>
        private void EchoCancellationAdminEnforcedStateChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(EchoCancellationSwitchEnabled));
            RaisePropertyChanged(nameof(EchoCancellationSwitch));
        }

        /// <summary>
        /// Queued with InvokeAsync, so the caller is not blocked while the UI thread raises the
        /// change, unlike the synchronous Invoke used for collection edits.
        /// </summary>
        private void MicVolumeMappingInfo_MicVolumeMappingTypeReloaded(object sender, EventArgs e)
        {
            _dispatcher.InvokeAsync(() =>
            {
                RaisePropertyChanged(nameof(SelectedMicVolumeMappingOption));
            });
        }

        /// <summary>
        /// Wraps one unrecognized device with an on/off switch tied to the headset list manager's
        /// local allowed devices. The starting state comes from the device type at construction.
        /// </summary>
        public class BvcDeviceSwitch
        {
            private bool _bvcActivationSwitch;
            private readonly IHeadsetListManager _headsetListManager;

            /// <summary>
            /// SetBvcActivationSwitch runs last because it reads DeviceViewModel, which must
            /// already be stored.
            /// </summary>
            public BvcDeviceSwitch(DeviceViewModel deviceViewModel, SmokescreenModel smokescreen, IHeadsetListManager headsetListManager)
            {
                DeviceViewModel = deviceViewModel;
                Smokescreen = smokescreen;
                _headsetListManager = headsetListManager;
                SetBvcActivationSwitch();
            }

            public DeviceViewModel DeviceViewModel { get; }
            private SmokescreenModel Smokescreen { get; }

            public bool BvcActivationSwitch
            {
                get
                {
                    return _bvcActivationSwitch;
                }
                set
                {
                    if (_bvcActivationSwitch != value)
                    {
                        // Turning a device on first shows a warning dialog with the smokescreen
                        // up, and the using block lowers it when the dialog closes. Only its
                        // TurnOn button (the negative one, result Cancel) goes on to enable the
                        // device. Its Cancel button (OK) or closing the dialog (None) returns here
                        // and leaves the switch, the allowed list and analytics untouched. Turning
                        // off never prompts.
                        if (value)
                        {
                            using (Smokescreen.Enable())
                            {
                                var dialog = DialogWindowFactory.CreateAllowHVCLocalWarningDialog();
                                if (dialog.ShowDialog() != MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }
                        }
                        // Reached only when turning off, or after the confirmation when turning
                        // on. The device is then added to or removed from the local allowed list
                        // by interface name and reported to analytics by display name.
                        _bvcActivationSwitch = value;
                        if (_bvcActivationSwitch)
                        {
                            _headsetListManager.AddLocalAllowedDevice(DeviceViewModel.InterfaceName);
                        }
                        else
                        {
                            _headsetListManager.RemoveLocalAllowedDevice(DeviceViewModel.InterfaceName);
                        }
                        AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.HeadsetVcActivateDevice(DeviceViewModel.DisplayName, _bvcActivationSwitch));
                    }
                }
            }

            /// <summary>
            /// Sets the field only: no dialog, no manager call and no analytics event.
            /// RestoreHeadsetVcDefaults clears the allowed list itself before calling this.
            /// </summary>
            public void ResetBvcActivationSwitch()
            {
                _bvcActivationSwitch = false;
            }

            /// <summary>
            /// A null device maps to Undefined. An interface name equal to the literal
            /// DeviceInterface_FriendlyName counts as SystemBlocked; otherwise the audio device's
            /// own type is used.
            /// </summary>
            private HeadsetVcDeviceType GetHeadsetVcDeviceType()
            {
                if (DeviceViewModel == null)
                {
                    return HeadsetVcDeviceType.Undefined;
                }

                return DeviceViewModel.InterfaceName == "DeviceInterface_FriendlyName"
                    ? HeadsetVcDeviceType.SystemBlocked
                    : DeviceViewModel.AudioDevice.HeadsetVcDeviceType;
            }

            /// <summary>
            /// SystemBlocked starts off and LocalAllowed starts on. Any other type raises an
            /// assertion and leaves the switch at its default of false.
            /// </summary>
            private void SetBvcActivationSwitch()
            {
                var headsetVcDeviceType = GetHeadsetVcDeviceType();
                switch (headsetVcDeviceType)
                {
                    case HeadsetVcDeviceType.SystemBlocked:
                        {
                            _bvcActivationSwitch = false;
                            return;
                        }
                    case HeadsetVcDeviceType.LocalAllowed:
                        {
                            _bvcActivationSwitch = true;
                            return;
                        }
                    default:
                        {
                            var assertHelper = ServiceContainer.Instance.Resolve<IAssertHelper>();
                            assertHelper.Assert(false, $"Invalid headsetVcDeviceType for SetBvcActivationSwitch: {headsetVcDeviceType}");
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Created on the first read and reused on every later one, which is why the constructor is
        /// private.
        /// </summary>
        public static PreferencesViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PreferencesViewModel();
                }

                return _instance;
            }
        }

        private static PreferencesViewModel _instance;
    }


}
