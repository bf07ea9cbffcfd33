/*
 * Drives a header's latest-call-summary entry and popup, shows the signed-in identity, reflects
 * widget state, and offers commands to open the summary, copy a share string, refresh the profile
 * and toggle the widget. AttachHandlers subscribes to account and widget events and to two
 * message-hub messages, and these update the flags behind the bound properties.
 * InitUserSpecificFields seeds those flags from stored data for the current user. DeAttachHandlers
 * removes the same subscriptions. ResetFlagsToDefaults restores the constructor's flag values but
 * leaves subscriptions alone.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brirelor.AppHelper;
using Brirelor.Analytics;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Notifications;
using Brirelor.Services;
using Shared.Analytics;
using Shared.Helpers;
using DryIoc;

namespace Brirelor.UI.ViewModels
{
    public class HeaderViewModel : BindableBase
    {
        public event EventHandler ShowHideWidgetRequested;

        bool _latestCallSummaryDataReady;
        bool _isVisible;
        bool _latestCallSummaryAvailable;
        bool _firstLatestCallSummaryShown;
        bool _callSummaryNotificationCompleted;
        /// <summary>
        /// Guards AttachHandlers and DeAttachHandlers so repeated calls neither subscribe twice nor
        /// unsubscribe what was never added.
        /// </summary>
        bool _handlersAttached;

        UserProfileInfo _userProfileInfo;
        bool _hasWarning;
        IWidgetInfo _widgetInfo;

        RelayCommand _latestCallSummaryCommand;
        RelayCommand _shareBrirelorCommand;
        RelayCommand _refreshProfileCommand;
        RelayCommand _showHideWidgetCommand;

        readonly ILogger _logger = LogWrapper.GetLogger(nameof(HeaderViewModel));
        /// <summary>
        /// Field initializers run before the constructor body, so these services are resolved from
        /// the container as the object is created.
        /// </summary>
        readonly ISettingsStorage _settingsStorage = DryIoc.Resolver.Resolve<ISettingsStorage>(ServiceContainer.Instance);
        readonly IAccountManager _accountManager = DryIoc.Resolver.Resolve<IAccountManager>(ServiceContainer.Instance);
        readonly ILoginHelper _loginHelper = DryIoc.Resolver.Resolve<ILoginHelper>(ServiceContainer.Instance);

        public HeaderViewModel()
        {
            _isVisible = false;
            // Starts true, so LatestCallSummaryEnabled depends only on data readiness until the
            // setter turns availability off.
            _latestCallSummaryAvailable = true;
            _callSummaryNotificationCompleted = false;
            _firstLatestCallSummaryShown = false;
            _latestCallSummaryDataReady = false;
            _handlersAttached = false;

            _widgetInfo = DryIoc.Resolver.Resolve<IWidgetInfo>(ServiceContainer.Instance);
        }

        public bool LatestCallSummaryEnabled => _latestCallSummaryDataReady && _latestCallSummaryAvailable;
        /// <summary>
        /// Example: visible, data ready and available, notification completed, first summary not
        /// yet opened gives true. Once the summary command has run, the persisted shown flag keeps
        /// this false.
        /// </summary>
        public bool ShowLatestCallSummaryPopup => _isVisible && LatestCallSummaryEnabled && !_firstLatestCallSummaryShown && _callSummaryNotificationCompleted;
        /// <summary>
        /// The setter raises only the two derived properties, because bindings read availability
        /// through them.
        /// </summary>
        public bool LatestCallSummaryAvailable 
        {
            get
            {
                return _latestCallSummaryAvailable;
            }
            set
            {
                if (_latestCallSummaryAvailable != value)
                {
                    _latestCallSummaryAvailable = value;
                    RaisePropertyChanged(nameof(LatestCallSummaryEnabled));
                    RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
                }
            }
        }
        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }
            set
            {
                if (_hasWarning != value)
                {
                    _hasWarning = value;
                    RaisePropertyChanged(nameof(HasWarning));
                }
            }
        }
        /// <summary>
        /// Both values are read live from the widget service. Their change notices come from the
        /// handlers at the bottom, so they arrive only while handlers are attached.
        /// </summary>
        public bool WidgetIsOpened => _widgetInfo.IsOpened;
        public bool WidgetFeatureAvailable => _widgetInfo.FeatureAvailable;

        public string Email
        {
            get
            {
                // In OIDC mode the host identity stands in for an email, either the FQDN or the
                // host name depending on FqdnBasedInstallId.
                if (_loginHelper.LoginMode == LoginMode.Oidc)
                {
                    return _loginHelper.FqdnBasedInstallId ? SystemInfo.FQDN : SystemInfo.HostName;
                }
                else
                {
                    // Reads the account manager's profile rather than the local field, and yields
                    // null when no profile is loaded.
                    return _accountManager.UserProfileInfo?.email;
                }
            }
        }

        public UserProfileInfo UserProfileInfo
        {
            get
            {
                return _userProfileInfo;
            }
            set
            {
                if (_userProfileInfo != value)
                {
                    _userProfileInfo = value;
                    RaisePropertyChanged(nameof(UserProfileInfo));
                    // Email is raised as well so bindings re-read it when the profile changes.
                    RaisePropertyChanged(nameof(Email));
                }
            }
        }

        public void AttachHandlers()
        {
            if (_handlersAttached == false)
            {
                _accountManager.UserProfileInfoChanged += UserProfileInfoChanged;
                _widgetInfo.FeatureAvailabilityChanged += WidgetFeatureAvailabilityChanged;
                _widgetInfo.IsOpenedChanged += WidgetIsOpenedChanged;

                // The message handlers update the flags and then raise the derived properties that
                // depend on them.
                DataModelFactory.MessageHub.Register<HeaderViewModel, LatestCallSummaryDataReadyMessage>(this, (r, e) =>
                {
                    _latestCallSummaryDataReady = e.Ready;
                    RaisePropertyChanged(nameof(LatestCallSummaryEnabled));
                    RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
                });

                DataModelFactory.MessageHub.Register<HeaderViewModel, CallSummaryNotificationCompletedMessage>(this, (r, e) =>
                {
                    // Stays true once set, until ResetFlagsToDefaults clears it.
                    _callSummaryNotificationCompleted = true;
                    RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
                });

                _handlersAttached = true;
            }
        }

        public void DeAttachHandlers()
        {
            if (_handlersAttached == true)
            {
                _accountManager.UserProfileInfoChanged -= UserProfileInfoChanged;
                _widgetInfo.FeatureAvailabilityChanged -= WidgetFeatureAvailabilityChanged;
                _widgetInfo.IsOpenedChanged -= WidgetIsOpenedChanged;

                // Unregisters by message type for this recipient, matching the two registrations
                // above.
                DataModelFactory.MessageHub.UnRegister<LatestCallSummaryDataReadyMessage>(this);
                DataModelFactory.MessageHub.UnRegister<CallSummaryNotificationCompletedMessage>(this);
                _handlersAttached = false;
            }
        }

        public void OnVisibilityChange(bool windowVisible)
        {
            // The flag is stored at once, while the change notice is queued on the current
            // thread's dispatcher and raised later.
            _isVisible = windowVisible;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
            });
        }

        public void InitUserSpecificFields()
        {
            // Read before the change notices below are raised. It comes from settings storage,
            // where MarkFirstLatestCallSummaryAsShown writes it, so a summary already opened does
            // not bring the popup back.
            _firstLatestCallSummaryShown = _settingsStorage.FirstLatestCallSummaryShown;

            // Needs a loaded profile, since its id is dereferenced. If stored summary data exists
            // for that id, the data counts as ready and the notification as done.
            if (DryIoc.Resolver.Resolve<ICallSummaryDataStorage>(ServiceContainer.Instance).GetCallSummaryDataById(_accountManager.UserProfileInfo.id) != null)
            {
                _latestCallSummaryDataReady = true;
                _callSummaryNotificationCompleted = true; // assuming that notification was showed if we have data.

                RaisePropertyChanged(nameof(LatestCallSummaryEnabled));
                RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
            }
        }

        /// <summary>
        /// Raises no change notices and keeps _handlersAttached, so bindings see the defaults only
        /// after the next notice.
        /// </summary>
        public void ResetFlagsToDefaults()
        {
            _isVisible = false;
            _latestCallSummaryAvailable = true;
            _callSummaryNotificationCompleted = false;
            _firstLatestCallSummaryShown = false;
            _latestCallSummaryDataReady = false;
        }

        #region Commands

        public ICommand LatestCallSummaryCommand
        {
            get
            {
                // Created on first access and cached. Each command below follows the same pattern.
                return _latestCallSummaryCommand ?? (_latestCallSummaryCommand = new RelayCommand(param =>
                {                  
                    // The first open persists the shown flag, which hides the popup from then on.
                    if (!_firstLatestCallSummaryShown)
                    {
                        MarkFirstLatestCallSummaryAsShown();
                    }

                    AnalyticsFactory.Instance.Report(AnalyticEventComposer.LatestCallSummaryEvent(LatestCallSummarySource.MyBrirelorApp));
                    // The popup itself is opened elsewhere, through a LatestCallSummary
                    // notification trigger sent on the message hub.
                    DataModelFactory.MessageHub.Send(new NotificationTriggerMessage(Brirelor.Models.Notification.NotificationType.LatestCallSummary, 0, null, new BrirelorData()));
                }));
            }
        }

        public ICommand ShareBrirelorCommand
        {
            get
            {
                return _shareBrirelorCommand ?? (_shareBrirelorCommand = new RelayCommand(param =>
                {
                    AnalyticsFactory.Instance.Report(AnalyticEventComposer.ShareBrirelorEvent());

                    try
                    {
                        // A missing profile or share string passes null, which the clipboard
                        // rejects with ArgumentNullException. Both catch blocks log and report the
                        // failure without rethrowing it.
                        Clipboard.SetDataObject(_accountManager.UserProfileInfo?.ref_string);
                    }
                    catch (ArgumentNullException e)
                    {
                        _logger.LogWarning(e, "Share Brirelor link is missing.");
                        SentryHelper.SendInternalWarning(e, "Share Brirelor link is missing.", _logger);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "Error on Share Brirelor.");
                        SentryHelper.SendInternalWarning(e, "Error on Share Brirelor.", _logger);
                    }
                }));
            }
        }

        public ICommand RefreshProfileCommand
        {
            get
            {
                return _refreshProfileCommand ?? (_refreshProfileCommand = new RelayCommand(param =>
                {
                    // The call is not awaited. The fetched profile returns through
                    // UserProfileInfoChanged if handlers are attached.
                    _accountManager.FetchUserProfileInfoAsync();
                }));
            }
        }

        public ICommand ShowHideWidgetCommand
        {
            get
            {
                return _showHideWidgetCommand ?? (_showHideWidgetCommand = new RelayCommand(param =>
                {
                    // Nothing happens if no one has subscribed.
                    ShowHideWidgetRequested?.Invoke(this, EventArgs.Empty);
                }));
            }
        }

        #endregion Commands

        #region private 

        private void MarkFirstLatestCallSummaryAsShown()
        {
            // Writes storage before the field, so the shown state survives restarts and is read
            // back by InitUserSpecificFields.
            _settingsStorage.FirstLatestCallSummaryShown = true;
            _firstLatestCallSummaryShown = true;
            RaisePropertyChanged(nameof(ShowLatestCallSummaryPopup));
        }

        private void UserProfileInfoChanged(object sender, UserProfileInfo e)
        {
            // Goes through the property setter, so an unchanged value raises no notices.
            UserProfileInfo = e;
        }

        private void WidgetFeatureAvailabilityChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(WidgetFeatureAvailable));
        }

        private void WidgetIsOpenedChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(WidgetIsOpened));
        }

        #endregion private 
    }
}
