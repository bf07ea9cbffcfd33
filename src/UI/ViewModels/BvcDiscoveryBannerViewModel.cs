/*
 * Decides whether a headset VC discovery banner is shown and counts its showings in
 * ISettingsStorage. Visibility is derived from three flags: the banner is not closed, the feature
 * is reported available, and the state is Auto. Changes to these flags are followed by a manual
 * Visible notification, because Visible has no setter. The constructor starts the banner closed.
 * InitUserSpecificFields opens it while the stored count is below the configured limit,
 * AttachHandlers subscribes to availability and state messages, and VisibilityChanged counts each
 * hide until reaching the limit closes the banner. Closing, learn-more clicks and dismissals are
 * reported to analytics.
 */
using DryIoc;
using Brirelor.Analytics;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.UI.Views;
using Shared.Analytics;
using Shared.Analytics.Models;
using Shared.Helpers;
using System.Windows.Input;

namespace Brirelor.UI.ViewModels
{
    public class BvcDiscoveryBannerViewModel : BindableBase
    {
        private ISettingsStorage _settingsStorage;
        /// <summary>
        /// This flag stops the message handlers from being registered twice, and stops
        /// unregistering when nothing is registered.
        /// </summary>
        private bool _handlersAttached;

        private bool _bannerClosed;
        private bool _headsetVcEnabled;
        private HeadsetVcState _headsetVcState;

        private RelayCommand _closeCommand;
        private RelayCommand _learnMoreCommand;

        public BvcDiscoveryBannerViewModel()
        {
            _settingsStorage = ServiceContainer.Instance.Resolve<ISettingsStorage>();
            _handlersAttached = false;
            // The assignment goes through the property, so the banner starts closed; nothing shows
            // until InitUserSpecificFields finds the stored count below the limit.
            BannerClosed = true;
            _headsetVcEnabled = false;
            _headsetVcState = HeadsetVcState.Off;
        }
        public bool BannerClosed
        {
            get
            {
                return _bannerClosed;
            }
            set
            {
                if (value != _bannerClosed)
                {
                    _bannerClosed = value;
                    RaisePropertyChanged("BannerClosed");
                }
            }
        }

        public bool Visible
        {
            get
            {
                // Visible is computed on every read with no backing field, so any code that
                // changes one of its inputs must raise Visible itself.
                return !_bannerClosed && _headsetVcEnabled && _headsetVcState == HeadsetVcState.Auto;
            }
        }

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand((param) =>
        {
            // The reported count is the stored count plus one, while storage is set to the limit,
            // which marks the banner as used up: InitUserSpecificFields will not reopen it and
            // VisibilityChanged stops counting. For example, with a limit of 3 and a stored count
            // of 1, analytics reports 2 and storage becomes 3.
            int newBannerShowCount = (int)_settingsStorage.HeadsetVcBannerShowCount + 1;
            _settingsStorage.HeadsetVcBannerShowCount = Settings.Default.HeadsetVcBannerShowLimit;
            BannerClosed = true;
            RaisePropertyChanged("Visible");

            AnalyticEvent2 analyticEvent = AnalyticEventComposer.HeadsetVcDiscoveryBannerDismissedEvent(
                Shared.Analytics.HeadsetVcDiscoveryBannerDismissedSource.DISMISSED_BY_USER,
                newBannerShowCount);
            AnalyticsFactory.Instance.Report(analyticEvent);
        }));

        public ICommand LearnMoreCommand => _learnMoreCommand ?? (_learnMoreCommand = new RelayCommand((param) =>
        {
            Helpers.OpenUrl(UrlProvider.GetHeadsetVcLearnMoreUrl);
            AnalyticEvent2 analyticEvent = AnalyticEventComposer.HeadsetVcLearnMoreClickEvent(HeadsetVcLearnMoreClickSource.DISCOVERY_BANNER);
            AnalyticsFactory.Instance.Report(analyticEvent);
        }));

        public void AttachHandlers()
        {
            // Repeated calls return here, so each message type has one registration per instance
            // until DeAttachHandlers runs.
            if (_handlersAttached)
            {
                return;
            }

            DataModelFactory.MessageHub.Register<BvcDiscoveryBannerViewModel, HeadsetVcAvailabilityMessage>(
                this,
                (r, e) =>
                {
                    // IsDisabled is inverted into the enabled flag, so the banner hides while the
                    // feature is unavailable.
                    _headsetVcEnabled = !e.IsDisabled;
                    RaisePropertyChanged("Visible");
                });
            DataModelFactory.MessageHub.Register<BvcDiscoveryBannerViewModel, HeadsetVcStateMessage>(
                this,
                (r, e) =>
                {
                    // Only a banner that was showing is reported as dismissed.
                    bool wasVisible = Visible;
                    _headsetVcState = e.HeadsetVcState;
                    RaisePropertyChanged("Visible");
                    // A switch to Auto can make the banner appear again but reports nothing; the
                    // dismissal sends the stored count unchanged, not incremented.
                    if (wasVisible && _headsetVcState == HeadsetVcState.Off)
                    {
                        AnalyticEvent2 analyticEvent = AnalyticEventComposer.HeadsetVcDiscoveryBannerDismissedEvent(
                            Shared.Analytics.HeadsetVcDiscoveryBannerDismissedSource.DISMISSED_BY_TURNING_BVC_OFF,
                            (int)_settingsStorage.HeadsetVcBannerShowCount);
                        AnalyticsFactory.Instance.Report(analyticEvent);
                    }
                });

            _handlersAttached = true;

        }

        public void DeAttachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            DataModelFactory.MessageHub.UnRegister<HeadsetVcAvailabilityMessage>(this, null);
            DataModelFactory.MessageHub.UnRegister<HeadsetVcStateMessage>(this, null);

            // Clearing the flag after both removals lets a later AttachHandlers register again.
            _handlersAttached = false;
        }

        public void InitUserSpecificFields()
        {
            // The feature is marked enabled before the limit check, so the banner can show without
            // an availability message having arrived.
            _headsetVcEnabled = true;

            // Below the limit, the banner opens and takes its state from storage; at or above it,
            // BannerClosed keeps its current value.
            if (_settingsStorage.HeadsetVcBannerShowCount < Settings.Default.HeadsetVcBannerShowLimit)
            {
                BannerClosed = false;
                _headsetVcState = _settingsStorage.HeadsetVcState;
                RaisePropertyChanged("Visible");
            }
        }

        public void VisibilityChanged(bool isVisible)
        {
            // Only a change to hidden counts as one showing, so a show followed by a hide adds
            // one; the null check skips counting when no storage is set.
            if (isVisible || _settingsStorage == null)
            {
                return;
            }

            if (_settingsStorage.HeadsetVcBannerShowCount < Settings.Default.HeadsetVcBannerShowLimit)
            {
                // With a limit of 3, successive hides move the count from 0 to 1, 2, then 3; the
                // third hide closes the banner and reports 3. After that, the outer check stops
                // further increments.
                _settingsStorage.HeadsetVcBannerShowCount++;

                if (_settingsStorage.HeadsetVcBannerShowCount == Settings.Default.HeadsetVcBannerShowLimit)
                {
                    BannerClosed = true;
                    RaisePropertyChanged("Visible");
                    AnalyticEvent2 analyticEvent = AnalyticEventComposer.HeadsetVcDiscoveryBannerDismissedEvent(
                        Shared.Analytics.HeadsetVcDiscoveryBannerDismissedSource.DISMISSED_BY_LIMIT_REACHED,
                        (int)_settingsStorage.HeadsetVcBannerShowCount);
                    AnalyticsFactory.Instance.Report(analyticEvent);
                }
            }
        }
    }
}
