/*
 * Drives the page shown while the app is disabled. The menu starts with sign-out shown and
 * preferences and setup hidden. UpdateMenuItemsVisibility derives the remaining items from the
 * account and update managers. Attaching and detaching are forwarded to the header once each,
 * guarded by a flag, and the update command closes the update windows, starts the download and
 * reports an analytics event.
 */
using Brirelor.AppHelper;
using Brirelor.Analytics;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Services;

using System.Windows.Input;

using DryIoc;

namespace Brirelor.UI.ViewModels
{
    public class DisabledAppPageViewModel : BindableBase, IPageViewModel
    {
        public HeaderViewModel HeaderViewModel { get; private set; }

        private readonly ILogger _logger;
        private readonly IAccountManager _accountManager;
        private readonly IUpdateManager _updateManager;

        private bool _handlersAttached;
        /// <summary>
        /// Items not set here keep their defaults until UpdateMenuItemsVisibility runs.
        /// </summary>
        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility(){ Preferences = false, SetupBrirelor = false, SignOut = true};

        public DisabledAppPageViewModel()
        {
            _logger = LogWrapper.GetLogger("DisabledAppPageViewModel");
            // Both managers are resolved once from the container at construction.
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _updateManager = ServiceContainer.Instance.Resolve<IUpdateManager>();
            _handlersAttached = false;
            HeaderViewModel = new HeaderViewModel();
        }

        public void UpdateMenuItemsVisibility()
        {
            // Null when the profile or any nested part is missing. null or true gives Quit shown
            // and Relaunch hidden, and only false gives the reverse, so exactly one of the two is
            // shown.
            var quit = _accountManager.UserProfileInfo?.settings?.quit?.available;
            MenuItemsVisibility.Quit = quit != false;
            MenuItemsVisibility.Relaunch = quit == false;

            MenuItemsVisibility.CheckForUpdate = _updateManager.UpdateFeatureAvailable;

            MenuItemsVisibility.ContactSupport = _accountManager.ContactSupportAvailable;

            MenuItemsVisibility.ReportProblem = _accountManager.ReportProblemAvailable;
            // Debug logs are offered exactly when reporting a problem is not.
            MenuItemsVisibility.GetDebugLogs = !_accountManager.ReportProblemAvailable;

            // Raised once after every item has been set on the existing object.
            RaisePropertyChanged("MenuItemsVisibility");
        }

        public void AttachHandlers()
        {
            // Repeated calls do nothing until DeAttachHandlers has run.
            if (!_handlersAttached)
            {
                HeaderViewModel?.AttachHandlers();
                _handlersAttached = true;
            }
        } 

        public void DeAttachHandlers()
        {
            if (_handlersAttached)
            {
                HeaderViewModel?.DeAttachHandlers();
                _handlersAttached = false;
            }
        }

        private RelayCommand _updateCommand;
        public ICommand UpdateCommand
        {
            get
            {
                return _updateCommand ?? (_updateCommand = new RelayCommand(param =>
                {
                    // Closes the update windows before starting the download, then records the
                    // event.
                    _updateManager.CloseUpdateWindows(CloseUpdateOrigin.UpdateFromApp);
                    _updateManager.PerformDownload();
                    AnalyticsFactory.Instance.Report(Shared.Analytics.AnalyticEventComposer.UpdateFromAppEvent());
                }));
            }
        }
    }
}
