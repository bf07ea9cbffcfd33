/*
 * Coordinates the in-app update flow. It turns profile update settings and server version answers
 * into a result code, a Default or Force strategy and stored reminder state, and uses them to
 * drive update windows, downloads and app blocking. A fetch goes out through the account manager.
 * Its answer comes back in HandleUpdateVersionInfoChanged, which stores version-specific settings,
 * publishes UpdateInfo, starts or cancels downloads and syncs the view model for the strategy.
 * Popups are shown either when a check finds the stored next-show time has passed or when a hub
 * trigger arrives; each is delayed on a cancellable task and then marshalled to the UI dispatcher.
 * Handlers are attached on login and detached on logout or error, and a global cancellation
 * source, recreated on each login, stops pending popups when it is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.UI;
using Brirelor.UI.Models.UpdateInfo;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using Shared.Helpers;
using IContainer = DryIoc.IContainer;
using MessageBox = Brirelor.UI.Views.Windows.MessageBox;

namespace Brirelor.Models.Update
{
    /// <summary>
    /// Raises property change notifications through BindableBase and keeps reminder data in
    /// ISettingsStorage, so the reminded count and next popup time outlive a restart.
    /// </summary>
    public class UpdateManager : BindableBase, IUpdateManager
    {
        private readonly ILogger _logger;
        private readonly Dispatcher _dispatcher;
        private readonly IAccountManager _accountManager;
        private readonly ISettingsStorage _settingsStorage;
        private readonly IAppUpdater _appUpdater;

        /// <summary>
        /// Both intervals are held in seconds. Their sum sets the delay after a postponed popup,
        /// and the availability interval alone bounds when a call-end trigger may show the popup.
        /// </summary>
        private readonly double _updatePopupTimer;
        private readonly double _updateIsAvailableTimer;

        private UpdateInfo _updateInfo;

        private bool _defaultPopupFeatureAvailable;
        /// <summary>
        /// True when the user started the current download and false for an automatic one.
        /// HandleDownloadFinished reads it to decide between installing and only checking the popup
        /// schedule.
        /// </summary>
        private bool _callDownloadManually;

        /// <summary>
        /// Cancelled on logout, error or process exit. A cancelled source cannot be reset, so a new
        /// one is created on every login.
        /// </summary>
        private CancellationTokenSource _globalCancellationTokenSource;
        private bool _handlersAttached;
        /// <summary>
        /// Records whether the pending fetch came from the manual check, so the answer handler
        /// knows to close the progress box and show a result.
        /// </summary>
        private bool _fetchLatest;
        private Window _checkForUpdateWindow;
        private Window _defaultUpdateWindow;
        private Window _forceUpdateWindow;
        /// <summary>
        /// Assigned only from the server's update_strategy. When an answer carries none, the
        /// earlier value stays in effect.
        /// </summary>
        private Strategy _strategy;
        private bool _isAppForcelyDisabled;
        public event EventHandler<ForceDisableAppArgs> ForceDisableApp;
        /// <summary>
        /// The reminded count is reset to this value on a new version or after the app has caught
        /// up. The field is public and static, so changing it affects every instance.
        /// </summary>
        public static uint UpdateRemindedCountDefault = 0;
        private bool _updateFeatureAvailable;
        public bool UpdateFeatureAvailable
        {
            get => _updateFeatureAvailable;
            set
            {
                if (_updateFeatureAvailable != value)
                {
                    _updateFeatureAvailable = value;
                    RaisePropertyChanged();
                }
            }
        }
        public DefaultUpdateViewModel DefaultUpdateViewModel { get; private set; }
        public ForceUpdateViewModel ForceUpdateViewModel { get; private set; }
        public UpdateInfo UpdateInfo
        {
            get => _updateInfo;
            private set
            {
                if(_updateInfo != value)
                {
                    _updateInfo = value;
                    // Assigning a value that differs by != raises the change notifications and
                    // broadcasts the new info over the message hub.
                    NotifyUpdateInfoChange();
                }
            } 
        }
        public bool IsAppForcelyDisabled {
            get => _isAppForcelyDisabled;
            private set
            {
                if (_isAppForcelyDisabled != value)
                {
                    _isAppForcelyDisabled = value;
                    // Listeners hear ForceDisableApp only on a real change, so assigning the same
                    // value again raises nothing.
                    ForceDisableApp?.Invoke(this, new ForceDisableAppArgs(_isAppForcelyDisabled));
                }
            }
        }
        /// <summary>
        /// Set only from the profile's auto_download flag. When it is true, a newer version is
        /// downloaded without asking.
        /// </summary>
        public bool AutoUpdateFeatureAvailable { get; private set; }

        public UpdateManager(Dispatcher dispatcher, 
                             IAccountManager accountManager, 
                             ISettingsStorage settingsStorage,
                             IAppUpdater appUpdater)
        {
            _logger = LogWrapper.GetLogger("UpdateManager");
            _dispatcher = dispatcher;
            // Both view models exist before any login because AttachHandlers subscribes to their
            // events.
            DefaultUpdateViewModel = new DefaultUpdateViewModel(Strategy.Default);            
            ForceUpdateViewModel = new ForceUpdateViewModel(Strategy.Force);           
            _accountManager = accountManager;
            _settingsStorage = settingsStorage;
            _appUpdater = appUpdater;

            _updatePopupTimer = Settings.Default.UpdatePopupFrequency.TotalSeconds;
            _updateIsAvailableTimer = Settings.Default.UpdateIsAvailableTimer.TotalSeconds;
           
            UpdateFeatureAvailable = false;
            AutoUpdateFeatureAvailable = false;
            _defaultPopupFeatureAvailable = false;

            _globalCancellationTokenSource = new CancellationTokenSource();

            // The account-state and process-exit subscriptions are made once here. All other
            // handlers are attached per login through AttachHandlers.
            _accountManager.StateChanged += HandleAccountStateChanged;
            AppDomain.CurrentDomain.ProcessExit += AppDomain_ProcessExit;
        }

        public void OnUserProfileUpdateSettingsChanged(UpdateSetting updateSetting)
        {
            // A null setting turns every feature flag off. Updates count as available only when
            // available is true and prevent_update is not "on".
            UpdateFeatureAvailable = updateSetting?.available == true && updateSetting?.prevent_update != "on";
            AutoUpdateFeatureAvailable = updateSetting?.auto_download ?? false; 
            _defaultPopupFeatureAvailable = updateSetting?.popup?.available == true;
            _appUpdater.InstallationLevel = updateSetting.GetInstallationLevelType();

            // If the running build is at least the stored last-available version, the announced
            // update has been installed, so leftover reminder state is normalized before the next
            // fetch.
            if (EnvHelper.BrirelorVersion >= new Version(_settingsStorage.LastAvailableVersion))
            {
                // The app was updated.
                FixSettingsInconsistencies();
            }

            // A background fetch; passing false means no result box is shown when the answer
            // arrives.
            FetchUpdateInfo(false);
        }

        public void ShowCheckForUpdateWindow()
        {
            _logger.LogDebug("Checking for update...");
            // The progress box stays open until ShowCheckForUpdateResponse closes it on the
            // dispatcher after the server answers.
            _checkForUpdateWindow = new MessageBox(TranslationSourceViewModel.Instance["CheckingForUpdate"]);
            _checkForUpdateWindow.Show();
            FetchUpdateInfo(true);
        }
        
        public void ShowUpdateWindow(OpenUpdateOrigin openOrigin)
        {
            // The strategy comes from the last server answer. Any value other than Default or
            // Force opens no window.
            switch (_strategy)
            {
                case Strategy.Default:
                    ShowDefaultUpdateWindow(openOrigin);
                    break;
                case Strategy.Force:
                    // Open force window                    
                    ShowForceUpdateWindow(openOrigin);
                    // Recomputed after the window is shown. With a remind count of 3, a reminded
                    // count of 3 disables the app, while 2 leaves it enabled.
                    IsAppForcelyDisabled = ForceUpdateViewModel.UpdateRemindedCount >= ForceUpdateViewModel.UpdateRemindCount;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The update windows reach this through HandleUpdateCalled. The download uses the package
        /// of the current UpdateInfo and starts on the dispatcher.
        /// </summary>
        public void PerformDownload()
        {
            _logger.LogInfo($"Trying to Update v.{UpdateInfo?.Version}");
            // Set before dispatching so HandleDownloadFinished treats the result as
            // user-initiated. The lambda reads the field only when it runs.
            _callDownloadManually = true;

            _dispatcher.InvokeAsync(() =>
            {
                _appUpdater.StartDownload(UpdateInfo?.Package, _callDownloadManually);
            });
        }

        public void CloseUpdateWindows(CloseUpdateOrigin closeOrigin)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread. Off the UI thread the
            // close is marshalled synchronously, so the method returns only after both windows are
            // handled.
            if (_dispatcher != Dispatcher.CurrentDispatcher)
            {
                _dispatcher.Invoke(() =>
                {
                    CloseDefaultUpdateWindow(closeOrigin);
                    CloseForceUpdateWindow(closeOrigin);
                });
            }
            else
            {
                CloseDefaultUpdateWindow(closeOrigin);
                CloseForceUpdateWindow(closeOrigin);
            }
        }

        public void AttachHandlers()
        {
            // The flag keeps a second login event without a logout from subscribing every handler
            // twice.
            if (_handlersAttached)
            {
                return;
            }

            _accountManager.UpdateVersionInfoChanged += HandleUpdateVersionInfoChanged;
            
            DefaultUpdateViewModel.SkipPopupCalled += HandleSkipPopupCalled;
            DefaultUpdateViewModel.SchedulePopupCalled += HandleSchedulePopupCalled;
            DefaultUpdateViewModel.UpdateCalled += HandleUpdateCalled;
            ForceUpdateViewModel.SchedulePopupCalled += HandleSchedulePopupCalled;
            ForceUpdateViewModel.UpdateCalled += HandleUpdateCalled;

            _appUpdater.DownloadFinished += HandleDownloadFinished;

            // The hub callback forwards popup triggers to HandleShowUpdatePopupTriggerMessage, and
            // DetachHandlers unregisters it.
            DataModelFactory.MessageHub.Register<UpdateManager, ShowUpdatePopupTriggerMessage>(this, (r, e) => { HandleShowUpdatePopupTriggerMessage(e); });

            _handlersAttached = true;
        }

        public void DetachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            // Mirrors AttachHandlers handler for handler, so a later login can attach again
            // without duplicates.
            _accountManager.UpdateVersionInfoChanged -= HandleUpdateVersionInfoChanged;

            DefaultUpdateViewModel.SkipPopupCalled -= HandleSkipPopupCalled;
            DefaultUpdateViewModel.SchedulePopupCalled -= HandleSchedulePopupCalled;
            DefaultUpdateViewModel.UpdateCalled -= HandleUpdateCalled;
            ForceUpdateViewModel.SchedulePopupCalled -= HandleSchedulePopupCalled;
            ForceUpdateViewModel.UpdateCalled -= HandleUpdateCalled;

            _appUpdater.DownloadFinished -= HandleDownloadFinished;
            
            DataModelFactory.MessageHub.UnRegister<ShowUpdatePopupTriggerMessage>(this);

            _handlersAttached = false;
        }

        private void NotifyUpdateInfoChange()
        {
            RaisePropertyChanged("UpdateInfo");
            // ResultCode is announced together with UpdateInfo. The hub message carries the same
            // instance, which is null after a reset.
            RaisePropertyChanged("ResultCode");            
            DataModelFactory.MessageHub.Send(new UpdateInfoMessage(_updateInfo));
        }

        private void HandleDownloadFinished(object sender, AppUpdaterArgs appUpdaterArgs)
        {
            _logger.LogInfo($"HandleDownloadFinished(). UpdaterState: {appUpdaterArgs.State}, IsManually: {_callDownloadManually}.");
            // A finished download is expected only after a newer version was reported. In any
            // other case the assertion fires and nothing more is done.
            if (UpdateInfo.ResultCode == ResultCode.UpToDate)
            {
                ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, "HandleDownloadFinished triggered when ResultCode is UpToDate");
                return;
            }
            // The info object is changed in place, so its setter would not fire. Notifying by hand
            // tells listeners the update can now be offered.
            UpdateInfo.ResultCode = ResultCode.UpdateAvailable;
            NotifyUpdateInfoChange();

            if (_callDownloadManually)
            {
                // Update strategy triggered
                if (appUpdaterArgs.State == UpdaterState.Success)
                {
                    // Installation goes ahead only when preparation succeeds. Popups are switched
                    // off first so none is shown for this version afterwards. If preparation
                    // fails, nothing further happens.
                    if (_appUpdater.PrepareUpdate())
                    {
                        ChangeNeverShowUpdatePopup(true);
                        _appUpdater.Update();
                    }
                }
                else
                {
                    // A failed manual download counts as a postponement: the reminded count rises
                    // and the next popup is scheduled.
                    ChangeUpdateSettingsInStorage();
                }
            }
            else
            {
                // Silent update
                CheckUpdatePopupNextShowTime();
            }
        }    

        private void HandleUpdateCalled(object sender, EventArgs e)
        {
            PerformDownload();
        }

        private void HandleSchedulePopupCalled(object sender, EventArgs e)
        {
            _logger.LogInfo("Update scheduled");
            // Postponing raises the reminded count and moves the next popup out. Under Force this
            // brings the app one step closer to being disabled.
            ChangeUpdateSettingsInStorage();
        }

        private void HandleSkipPopupCalled(object sender, EventArgs e)
        {
            _logger.LogInfo("Update skipped");
            // Skipping turns popups off until a different version is reported, because
            // ChangeVersionSpecificSettings turns them back on then.
            ChangeNeverShowUpdatePopup(true);
        }

        private void ChangeUpdateSettingsInStorage()
        {
            // Example: a popup frequency of 86400 s and an availability timer of 3600 s put the
            // next popup 90000 s ahead. A call-end trigger may then show it from 86400 s on.
            var nextShowTime = DateTime.UtcNow.AddSeconds(_updatePopupTimer + _updateIsAvailableTimer);
            var remindedCount = _settingsStorage.UpdateRemindedCount + 1;
            ChangeUpdateRemindedCount(remindedCount);
            ChangeUpdatePopupNextShowTime(nextShowTime);
        }

        private void FetchUpdateInfo(bool latest)
        {
            _logger.LogInfo($"Fetch update info. UpdateFeatureAvailable: {UpdateFeatureAvailable}, Latest {latest}.");
            // With the update feature off, no request is sent and _fetchLatest keeps its old
            // value.
            if (UpdateFeatureAvailable)
            {
                _fetchLatest = latest;
                _accountManager.CheckForUpdateAsync(_fetchLatest);
            }
        }

        /// <summary>
        /// Handles each fetch answer in order. It resolves the strategy and result code, stores
        /// version-specific state, publishes UpdateInfo, starts or stops a download, syncs the
        /// matching view model and then decides on a popup.
        /// </summary>
        private void HandleUpdateVersionInfoChanged(object sender, UpdateVersionInfoChangedArgs args)
        {
            // A failed background fetch is dropped silently. Only a manual check closes the
            // windows and reports the error.
            if (!args.Succeeded)
            {
                if (_fetchLatest)
                {
                    CloseUpdateWindows(CloseUpdateOrigin.NewVersion);                
                    ShowCheckForUpdateResponse(ResultCode.Error);                 
                }
                return;
            }
            // Any open update window is closed before the new data is applied. A later
            // ShowUpdateWindow builds a fresh one from the synced view model.
            CloseUpdateWindows(CloseUpdateOrigin.NewVersion);

            var strategy = args.VersionInfo.update_strategy;
            if (strategy != null)
            {
                _strategy = strategy.GetStrategy();
            }

            var currentVersion = EnvHelper.BrirelorVersion;            
            var latestVersion = new Version(args.VersionInfo.version);
            var lastAvailableVersion = new Version(_settingsStorage.LastAvailableVersion);

            ResultCode resultCode;
            // Example: running 2.4.0 against a server 2.5.0 gives UpdateAvailable, or
            // WaitingAutoDownload when auto download is on. Running 2.5.0 or newer gives UpToDate.
            if (currentVersion < latestVersion)
            {              
                resultCode = ResultCode.UpdateAvailable;
                if (AutoUpdateFeatureAvailable)
                {
                    resultCode = ResultCode.WaitingAutoDownload;
                }             
            }
            else
            {
                resultCode = ResultCode.UpToDate;
            }
            _logger.LogInfo($"Update version info received. ResultCode: {resultCode}, Strategy: {_strategy}, " +
                $"Public Update: {args.VersionInfo.is_update}, Channel: {args.VersionInfo.release_channel}, " +
                $"Current version: \"{currentVersion}\", New version: \"{latestVersion}\".");

            // This runs before the view models are synced, so Sync receives a reminded count that
            // a new version has already reset.
            ChangeVersionSpecificSettings(lastAvailableVersion, latestVersion);
                     
            UpdateInfo = new UpdateInfo(args.VersionInfo, resultCode);
            
            if (resultCode == ResultCode.UpToDate)
            {             
                // An up-to-date answer stops any download still running from an earlier result.
                _appUpdater.CancelDownload();                
            }
            else if (resultCode == ResultCode.WaitingAutoDownload)
            {
                // An automatic download is silent. When it ends, HandleDownloadFinished switches
                // the result to UpdateAvailable and checks the popup schedule.
                _callDownloadManually = false;
                _appUpdater.StartDownload(UpdateInfo.Package, _callDownloadManually);
            }

            switch (_strategy)
            {
                case Strategy.Default:
                    // Without a strategy from the server _strategy keeps its earlier value, and so
                    // does the remind count.
                    DefaultUpdateViewModel.Sync(_defaultPopupFeatureAvailable, strategy?.remind_count ?? DefaultUpdateViewModel.UpdateRemindCount, _settingsStorage.UpdateRemindedCount, UpdateInfo, currentVersion, latestVersion);
                    // The Default strategy never blocks the app, so any earlier block is lifted
                    // here.
                    IsAppForcelyDisabled = false;
                    break;
                case Strategy.Force:
                    ForceUpdateViewModel.Sync(_defaultPopupFeatureAvailable, strategy?.remind_count ?? ForceUpdateViewModel.UpdateRemindCount, _settingsStorage.UpdateRemindedCount, UpdateInfo);
                    // Under Force the app stays disabled once the stored reminded count reaches
                    // the remind count, for example 3 of 3.
                    IsAppForcelyDisabled = ForceUpdateViewModel.UpdateRemindedCount >= ForceUpdateViewModel.UpdateRemindCount;
                    break;
                default:
                    break;
            }

            // Only a plain UpdateAvailable checks the schedule here. WaitingAutoDownload leaves
            // that check to HandleDownloadFinished once the download ends.
            if (resultCode == ResultCode.UpdateAvailable)
            {
                CheckUpdatePopupNextShowTime();
            }

            if (_fetchLatest)
            {
                ShowCheckForUpdateResponse(resultCode);
            }
        }

        /// <summary>
        /// Returns every reminder setting to its resting state, with popups off until a newer
        /// version is reported. Each setting is written only when it differs, and each fix is
        /// logged as a warning.
        /// </summary>
        private void FixSettingsInconsistencies()
        {
            if (new Version(_settingsStorage.LastAvailableVersion) < EnvHelper.BrirelorVersion)
            {
                _logger.LogWarning("CheckSettingsInconsistencies(). Wrong LastAvailableVersion setting's value. Normalizing...");
                ChangeLastAvailableVersion(EnvHelper.BrirelorVersion);
            }

            if (_settingsStorage.UpdatePopupNextShowTime != null)
            {
                _logger.LogWarning("CheckSettingsInconsistencies(). Wrong UpdatePopupNextShowTime setting's value. Normalizing...");
                ChangeUpdatePopupNextShowTime(null);
            }

            if (_settingsStorage.NeverShowUpdatePopup == false)
            {
                _logger.LogWarning("CheckSettingsInconsistencies(). Wrong NeverShowUpdatePopup setting's value. Normalizing...");
                ChangeNeverShowUpdatePopup(true);
            }

            if (_settingsStorage.LastAvailableVersionStrategy != Strategy.Default)
            {
                _logger.LogWarning("CheckSettingsInconsistencies(). Wrong LastAvailableVersionStrategy setting's value. Normalizing...");
                ChangeLastAvailableVersionStrategy(Strategy.Default);
            }

            // ChangeUpdateRemindedCount also pushes the value into the view model of the current
            // strategy.
            if (_settingsStorage.UpdateRemindedCount != UpdateRemindedCountDefault)
            {
                _logger.LogWarning("CheckSettingsInconsistencies(). Wrong UpdateRemindedCount setting's value. Normalizing...");
                ChangeUpdateRemindedCount(UpdateRemindedCountDefault);
            }
        }

        /// <summary>
        /// Runs for a plain UpdateAvailable answer and after a silent download. It opens the popup
        /// only when popups are on, the strategy allows them and the stored time is due.
        /// </summary>
        private void CheckUpdatePopupNextShowTime()
        {
            if (_settingsStorage.NeverShowUpdatePopup == true)
            {
                _logger.LogInfo("CheckUpdatePopupNextShowTime(): Skipped, NeverShowUpdatePopup: true");
                return;
            }

            // Only Default updating strategy has a timer for updating, so we can skip when defaultPopupFeatureAvailable is off.
            if (_strategy == Strategy.Default && _defaultPopupFeatureAvailable == false)
            {
                _logger.LogInfo($"CheckUpdatePopupNextShowTime(): Skipped, Strategy: {_strategy}, DefaultPopupFeatureAvailable: {_defaultPopupFeatureAvailable}");
                return;
            }

            if (_settingsStorage.UpdatePopupNextShowTime == null)
            {
                // normally shouldn't be
                //situation like msg center send notification message to some people without updating their version.
                //in that case these user cannot get new version info data, so we set the next show time for the future
                //like if he gets new version after delay time
                _settingsStorage.UpdatePopupNextShowTime = DateTime.UtcNow.AddSeconds(_updateIsAvailableTimer);
            }

            var showTimeDifference = _settingsStorage.UpdatePopupNextShowTime?.Subtract(DateTime.UtcNow);
            // The popup opens only when the stored time is now or past. A time still ahead waits
            // for a later check or trigger.
            if (showTimeDifference != null && showTimeDifference <= TimeSpan.Zero)
            {
                ShowUpdatePopup(OpenUpdateOrigin.Scheduled);
            }
        }

        /// <summary>
        /// An async void method, so callers do not wait for it. Exceptions from the delay and the
        /// scheduling are caught inside.
        /// </summary>
        private async void ShowUpdatePopup(OpenUpdateOrigin openOrigin, TimeSpan delay = default, CancellationToken? cancellationToken = default)
        {
            // Only Default updating strategy has a .Default popup, so we can skip when defaultPopupFeatureAvailable is off.
            if (_strategy == Strategy.Default && !_defaultPopupFeatureAvailable)
            {
                return;
            }

            if (_settingsStorage.NeverShowUpdatePopup == true)
            {
                _logger.LogInfo("ShowUpdatePopup(): Skipped, NeverShowUpdatePopup: true");
                return;
            }

            // Without a caller token this returns the global source itself, so cancelling it on
            // logout or process exit stops every pending popup at once. A linked source is created
            // only when a token is given, and it is disposed once the popup is done.
            var cancellationTokenSource = CreateLinkedTokenSourceWithGlobalToken(cancellationToken);
            try
            {
                // With the default zero delay the window is queued at once. The continuation
                // shares the token, so a cancelled delay also cancels it and the await throws
                // TaskCanceledException.
                await Task.Delay(delay, cancellationTokenSource.Token)
                          .ContinueWith((Task delayTask) =>
                                                {
                                                    _dispatcher.InvokeAsync(() =>
                                                    {
                                                        ShowUpdateWindow(openOrigin);
                                                    });
                                                }, cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                _logger.LogInfo("Show update popup canceled.");
            }
            catch (Exception exc)
            {
                // Other failures are reported as a warning and are not rethrown.
                SentryHelper.SendWarning(exc, exc.Message, _logger);
            }
            finally
            {
                // The global source is shared and must survive, so only a linked source made for
                // this call is disposed.
                if (cancellationToken.HasValue)
                {
                    cancellationTokenSource.Dispose();
                }
            }
        }

        private void ChangeVersionSpecificSettings(Version lastAvailableVersion, Version latestVersion)
        {
            // Read before the current strategy is stored over the previous one.
            var previousAndCurrentStrategiesAreForce = PreviousAndCurrentStrategiesAreForce();
            ChangeLastAvailableVersionStrategy(_strategy);

            // For the same version, only the strategy is refreshed and reminder state is kept, so
            // repeated fetches do not reset the count.
            if(lastAvailableVersion == latestVersion)
            {
                _logger.LogInfo($"ChangeVersionSpecificSettings(). lastAvailableVersion is equal to latestVersion. LastAvailableVersion: {lastAvailableVersion}, LatestVersion: {latestVersion}.");
                return;
            }

            // The stored version never drops below the running build. For example, running 3.1
            // against a server 3.0 stores 3.1.
            if (EnvHelper.BrirelorVersion > latestVersion)
            {
                ChangeLastAvailableVersion(EnvHelper.BrirelorVersion);
            }
            else
            {
                ChangeLastAvailableVersion(latestVersion);
            }
            
            ChangeNeverShowUpdatePopup(false);

            // When Force follows Force, the reminded count and schedule carry over to the new
            // version, so reminders toward disabling the app keep adding up.
            if (!previousAndCurrentStrategiesAreForce)
            {
                // Define default settings.
                ChangeUpdatePopupNextShowTime(null);
                ChangeUpdateRemindedCount(UpdateRemindedCountDefault);
            }
        }

        private bool PreviousAndCurrentStrategiesAreForce()
        {
            // Default then Force, or Force then Default, gives false, so a version change under
            // them resets the reminders.
            return _strategy == Strategy.Force && _settingsStorage.LastAvailableVersionStrategy == Strategy.Force;
        }

        private void ShowCheckForUpdateResponse(ResultCode resultCode)
        {
            // Runs on the dispatcher because it closes and opens windows, and answers can arrive
            // on another thread.
            _dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Closing sits in try with the result in finally, so the answer is still shown
                    // if closing the progress box fails.
                    _checkForUpdateWindow?.Close();
                    _checkForUpdateWindow = null;
                }
                finally
                {
                    switch (resultCode)
                    {
                        case ResultCode.Error:
                            MessageBox.Show(TranslationSourceViewModel.Instance["GeneralErrorMessage"]);
                            break;
                        case ResultCode.UpToDate:
                            MessageBox.Show(TranslationSourceViewModel.Instance["BrirelorIsUpToDate"]);
                            break;
                        case ResultCode.WaitingAutoDownload:
                        // A pending auto download is presented like an available update and opens
                        // the same window.
                        case ResultCode.UpdateAvailable:
                            ShowUpdateWindow(OpenUpdateOrigin.CheckForUpdate);
                            break;
                        default:
                            ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, $"HandleCheckForUpdateResponse: Given result code is unknown: {resultCode}.");
                            break;
                    }
                }
            });
        }
        
        private void AppDomain_ProcessExit(object sender, EventArgs e)
        {
            // The handler removes itself first so the cleanup runs once.
            AppDomain.CurrentDomain.ProcessExit -= AppDomain_ProcessExit;
            
            // Cancelling stops any popup still waiting in ShowUpdatePopup.
            _globalCancellationTokenSource.Cancel();
            _appUpdater.CancelDownload();
            _accountManager.StateChanged -= HandleAccountStateChanged;
            ResetOldInfo();
        }

        private void HandleAccountStateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case AccountManagerState.LoggedIn:
                    // A new source is needed because the last logout cancelled the old one, and
                    // cancelled tokens stay cancelled.
                    _globalCancellationTokenSource = new CancellationTokenSource();
                    AttachHandlers();
                    break;
                case AccountManagerState.LoggedOut:
                case AccountManagerState.GeneralError:
                    // The download and pending popups are stopped first. Handlers are removed and
                    // state is cleared only after that.
                    _appUpdater.CancelDownload();                    
                    _globalCancellationTokenSource.Cancel();
                    DetachHandlers();
                    ResetOldInfo();
                    break;
                default:
                    break;
            }            
        }

        private void ResetOldInfo()
        {
            // The UpdateFeatureAvailable backing field is set directly, so no change notification
            // is raised for it. A lifted block raises ForceDisableApp, so listeners enable the app.
            IsAppForcelyDisabled = false;
            _updateFeatureAvailable = false;
            // Setting null raises the change notifications and sends a hub message with null info.
            UpdateInfo = null;            
        }

        private void ChangeLastAvailableVersion(Version latestVersion)
        {
            _logger.LogDebug($"ChangeLastAvailableVersion(): lastAvailableVersion: {latestVersion}");
            // Stored as text and parsed back with new Version wherever it is read.
            _settingsStorage.LastAvailableVersion = latestVersion.ToString();
        }

        private void ChangeLastAvailableVersionStrategy(Strategy strategy)
        {
            _logger.LogDebug($"ChangeLastAvailableVersionStrategy(): strategy: {strategy}");
            _settingsStorage.LastAvailableVersionStrategy = strategy;
        }

        private void ChangeNeverShowUpdatePopup(bool neverShowPopup)
        {
            _logger.LogDebug($"ChangeNeverShowUpdatePopup(): neverShowPopup: {neverShowPopup}");
            _settingsStorage.NeverShowUpdatePopup = neverShowPopup;
        }

        private void ChangeUpdatePopupNextShowTime(DateTime? popupNextShowTime)
        {
            _logger.LogDebug($"ChangeUpdatePopupNextShowTime(): popupNextShowTime: {popupNextShowTime}");
            _settingsStorage.UpdatePopupNextShowTime = popupNextShowTime;
        }

        private void ChangeUpdateRemindedCount(uint remindedCount)
        {
            _logger.LogDebug($"ChangeUpdateRemindedCount(): remindedCount: {remindedCount}");
            _settingsStorage.UpdateRemindedCount = remindedCount;
            // Keeps the shown count of the active strategy's view model in step with storage. The
            // other view model keeps its old value.
            switch (_strategy)
            {
                case Strategy.Default:
                    DefaultUpdateViewModel.UpdateRemindedCount = remindedCount;
                    break;
                case Strategy.Force:
                    ForceUpdateViewModel.UpdateRemindedCount = remindedCount;
                    break;
                default:
                    break;
            }
        }

        private void CloseDefaultUpdateWindow(CloseUpdateOrigin closeOrigin)
        {
            if (IsDefaultUpdateWindowOpened())
            {
                _logger.LogInfo($"Close opened default update window. CloseOrigin: {closeOrigin}.");
                ((DefaultUpdateWindow)_defaultUpdateWindow).CloseOrigin = closeOrigin;
                _defaultUpdateWindow.Close();
            }
        }
        private void CloseForceUpdateWindow(CloseUpdateOrigin closeOrigin)
        {
            if (IsForceUpdateWindowOpened())
            {
                _logger.LogInfo($"Close opened force update window. CloseOrigin: {closeOrigin}.");
                ((ForceUpdateWindow)_forceUpdateWindow).CloseOrigin = closeOrigin;
                _forceUpdateWindow.Close();
            }
        }

        /// <summary>
        /// Finds the window by name among the open windows rather than through the stored field.
        /// The method is virtual, so it can be overridden.
        /// </summary>
        public virtual bool IsDefaultUpdateWindowOpened()
        {
            return WindowHelper.IsWindowOpen<Window>("BrirelorDefaultUpdateWindow");
        }

        public virtual bool IsForceUpdateWindowOpened()
        {
            return WindowHelper.IsWindowOpen<Window>("BrirelorForceUpdateWindow");
        }       

        private void ShowDefaultUpdateWindow(OpenUpdateOrigin openOrigin)
        {            
            // At most one window of each kind exists. An existing window is only activated and
            // brought to the front.
            if (_defaultUpdateWindow == null)
            {
                _defaultUpdateWindow = new DefaultUpdateWindow(DefaultUpdateViewModel, openOrigin);
                // The Closed handler clears the field so the next call builds a new window.
                _defaultUpdateWindow.Closed += (s, e) => { _defaultUpdateWindow = null; };
                _defaultUpdateWindow.Show();
            }
            _defaultUpdateWindow.Activate();
            _defaultUpdateWindow.BringWindowToTop();
        }

        private void ShowForceUpdateWindow(OpenUpdateOrigin openOrigin)
        {            
            if (_forceUpdateWindow == null)
            {
                _forceUpdateWindow = new ForceUpdateWindow(ForceUpdateViewModel, openOrigin);
                // Same lifecycle as the default window: the field is cleared on close and refilled
                // on the next show.
                _forceUpdateWindow.Closed += (s, e) => { _forceUpdateWindow = null; };
                _forceUpdateWindow.Show();
            }
            _forceUpdateWindow.Activate();
            _forceUpdateWindow.BringWindowToTop();
        }

        private void HandleShowUpdatePopupTriggerMessage(ShowUpdatePopupTriggerMessage e)
        {
            if (_settingsStorage.NeverShowUpdatePopup == true)
            {
                _logger.LogInfo("HandleShowUpdatePopupTriggerMessage(): Skipped, NeverShowUpdatePopup: true");
                return;
            }

            // A missing next-show time gives null, every comparison then fails and the popup is
            // skipped. Example: with a 3600 s timer and the next show 600 s ahead, the popup opens
            // after UpdatePopupDelay. A time already past, or more than 3600 s ahead, skips it.
            var showTimeDifference = _settingsStorage.UpdatePopupNextShowTime?.Subtract(DateTime.UtcNow);
            if (showTimeDifference >= TimeSpan.Zero && showTimeDifference <= TimeSpan.FromSeconds(_updateIsAvailableTimer))
            {
                // The message's own token is linked with the global one, so either of them can
                // cancel the delayed popup.
                ShowUpdatePopup(OpenUpdateOrigin.CallEnd, Settings.Default.UpdatePopupDelay, e.CancellationToken);
                return;
            }
            _logger.LogDebug($"HandleShowUpdatePopupTriggerMessage(): Update popup skipped. ShowTimeDifference is {showTimeDifference}");
        }

        /// <summary>
        /// Without a token the shared global source itself is returned, so the caller must not
        /// dispose it. With a token, a new linked source is made that the caller owns.
        /// </summary>
        private CancellationTokenSource CreateLinkedTokenSourceWithGlobalToken(CancellationToken? cancellationToken)
        {
            if (cancellationToken.HasValue)
            {
                return CancellationTokenSource.CreateLinkedTokenSource(_globalCancellationTokenSource.Token, cancellationToken.Value);
            }
            return _globalCancellationTokenSource;
        }
    }
}
