/*
 * Extends the shared update view model with display strings for the current and latest versions,
 * and adds a skip action that, like the base actions, only raises an event. Its Sync overload runs
 * the base Sync first and then formats both versions, so one call refreshes the counters, flags
 * and version text.
 */
using System.Windows;
using Brirelor.AppHelper;
using Brirelor.Analytics;

namespace Brirelor.UI.ViewModels
{
    using Shared.Analytics;
    using Shared.Analytics.Models;
    using System;

    public class DefaultUpdateViewModel : BaseUpdateViewModel
    {
        private readonly Common.Abstractions.ILogger _logger;
        public DefaultUpdateViewModel(Brirelor.Models.Update.Strategy strategy) : base(strategy)
        {
            _logger = LogWrapper.GetLogger(nameof(DefaultUpdateViewModel));
            // UpdateInfo stays null until Sync supplies one, so SendAnalytics reports a null
            // version before then.
            UpdateInfo = null;
        }
        public event EventHandler SkipPopupCalled;
        private string _latestVersion;
        public string LatestVersion
        {
            get
            {
                return _latestVersion;
            }
            set
            {
                if (_latestVersion != value)
                {
                    _latestVersion = value;
                    RaisePropertyChanged("LatestVersion");
                }
            }
        }
        private string _currentVersion;
        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            set
            {
                if (_currentVersion != value)
                {
                    _currentVersion = value;
                    RaisePropertyChanged("CurrentVersion");
                }
            }
        }

        public void SkipUpdatePopup()
        {
            SkipPopupCalled?.Invoke(this, EventArgs.Empty);
        }

        public void Sync(bool popupFeatureAvailable, uint remindCount, uint remindedCount, Models.UpdateInfo.UpdateInfo updateInfo, Version currentVersion, Version latestVersion)
        {
            Sync(popupFeatureAvailable, remindCount, remindedCount, updateInfo);
            // Both versions must be non-null, since ToString is called on them; Version.ToString
            // prints only the defined components, so new Version(1, 2, 3) becomes "1.2.3".
            CurrentVersion = currentVersion.ToString();
            LatestVersion = latestVersion.ToString();
        }
    }
}
