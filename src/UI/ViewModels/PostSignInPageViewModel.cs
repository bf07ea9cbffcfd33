using Brirelor.App;
using Brirelor.BackEnd;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Services;

using DryIoc;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The signed-in page of the main window: the header, the discovery banner, the update notice,
    /// the account's plan and the devices, and the menu items of a signed-in user.
    /// </summary>
    public class PostSignInPageViewModel : BindableBase, IPageViewModel
    {
        private readonly IAccountManager _accountManager;
        private readonly IUpdateManager _updateManager;

        private bool _handlersAttached;

        public HeaderViewModel HeaderViewModel { get; }

        public BvcDiscoveryBannerViewModel BvcDiscoveryBannerViewModel { get; }

        /// <summary>
        /// The plan panel: enabled while the profile's plan carries unlimited mode props.
        /// </summary>
        public UnlimitedModeViewModel UnlimitedModeViewModel { get; }

        /// <summary>
        /// The diagnose recording control, only when the program was started in a diagnose mode.
        /// </summary>
        public DiagnoseControlViewModel DiagnoseControlViewModel { get; } =
            BrirelorApp.DiagnoseMode == DiagnoseMode.None ? null : new DiagnoseControlViewModel();

        /// <summary>
        /// The update notice binds to the update manager's result.
        /// </summary>
        public IUpdateManager UpdateManager => _updateManager;

        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility() { SignOut = true };

        public PostSignInPageViewModel()
        {
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _updateManager = ServiceContainer.Instance.Resolve<IUpdateManager>();
            HeaderViewModel = new HeaderViewModel();
            BvcDiscoveryBannerViewModel = new BvcDiscoveryBannerViewModel();
            UnlimitedModeViewModel = new UnlimitedModeViewModel();
        }

        /// <summary>
        /// After each sign-in: the fields kept per user.
        /// </summary>
        public void InitUserSpecificFields()
        {
            HeaderViewModel.InitUserSpecificFields();
            BvcDiscoveryBannerViewModel.InitUserSpecificFields();
            UserProfileInfoChanged(this, _accountManager.UserProfileInfo);
        }

        /// <summary>
        /// After sign-out.
        /// </summary>
        public void ResetFlagsToDefaults()
        {
            HeaderViewModel.ResetFlagsToDefaults();
            UnlimitedModeViewModel.Disabled = true;
        }

        /// <summary>
        /// The menu items that the profile and the update settings decide; read when the menu opens.
        /// </summary>
        public void UpdateMenuItemsVisibility()
        {
            // As on the disabled-app page: an explicit false in the profile swaps Quit for Relaunch,
            // and exactly one of ReportProblem and GetDebugLogs is shown.
            var quit = _accountManager.UserProfileInfo?.settings?.quit?.available;
            MenuItemsVisibility.Quit = quit != false;
            MenuItemsVisibility.Relaunch = quit == false;
            MenuItemsVisibility.CheckForUpdate = _updateManager.UpdateFeatureAvailable;
            MenuItemsVisibility.ContactSupport = _accountManager.ContactSupportAvailable;
            MenuItemsVisibility.ReportProblem = _accountManager.ReportProblemAvailable;
            MenuItemsVisibility.GetDebugLogs = !_accountManager.ReportProblemAvailable;
            RaisePropertyChanged(nameof(MenuItemsVisibility));
        }

        /// <summary>
        /// The main window was shown or hidden.
        /// </summary>
        public void OnVisibilityChange(bool isVisible)
        {
            HeaderViewModel.OnVisibilityChange(isVisible);
        }

        public void AttachHandlers()
        {
            if (!_handlersAttached)
            {
                HeaderViewModel.AttachHandlers();
                BvcDiscoveryBannerViewModel.AttachHandlers();
                _accountManager.UserProfileInfoChanged += UserProfileInfoChanged;
                _handlersAttached = true;
            }
        }

        public void DeAttachHandlers()
        {
            if (_handlersAttached)
            {
                HeaderViewModel.DeAttachHandlers();
                BvcDiscoveryBannerViewModel.DeAttachHandlers();
                _accountManager.UserProfileInfoChanged -= UserProfileInfoChanged;
                _handlersAttached = false;
            }
        }

        /// <summary>
        /// A plan with unlimited mode props shows them; any other plan hides the panel.
        /// </summary>
        private void UserProfileInfoChanged(object sender, UserProfileInfo profile)
        {
            var props = profile?.mode?.props;
            if (props != null)
            {
                UnlimitedModeViewModel.Enable(props);
            }
            else
            {
                UnlimitedModeViewModel.Disabled = true;
            }
        }
    }
}
