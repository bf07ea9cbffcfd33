/*
 * Chooses which page the main window shows and runs its menu. The constructor subscribes to the
 * account manager's state and the update manager's disable event, then shows the fetching page.
 * Those events and the mediator message queue their work on the dispatcher, where SelectPage maps
 * a PageViews value to one of the cached page view models. A disable request is stored in
 * _appDisabled and applied whenever someone is signed in. Sign-in shows the disabled-app page in
 * place of the signed-in page while it is set, and sign-out clears it. DeAttachHandlers undoes the
 * subscriptions made here and those made by the pages.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Brirelor.App;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Services;
using Brirelor.UI.Views.Windows;
using DryIoc;
using MVVMFoundation;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The main window: which page it shows and its menu. The page follows the account state, the
    /// update manager's disabling of the app and the "SelectPageViewModel" mediator message; all of
    /// them may come from other threads and are handled on the window's.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(MainWindowViewModel));
        private readonly IBrirelorDispatcher _dispatcher;
        private readonly IAccountManager _accountManager;
        private readonly IUpdateManager _updateManager;

        /// <summary>
        /// The page view models are created once and reused, so switching back to a page shows the
        /// same instance with its state.
        /// </summary>
        private readonly ProgressPageViewModel _progressPageViewModel = new ProgressPageViewModel();
        private readonly FetchinDataPageViewModel _fetchinDataPageViewModel = new FetchinDataPageViewModel();
        private readonly WaitingForSignInPageViewModel _waitingForSignInPageViewModel = new WaitingForSignInPageViewModel();
        private readonly TryingToSignInPageViewModel _tryingToSignInPageViewModel = new TryingToSignInPageViewModel();
        private readonly GeneralErrorPageViewModel _generalErrorPageViewModel = new GeneralErrorPageViewModel();
        private readonly NoInternetConnectionPageViewModel _noInternetConnectionPageViewModel = new NoInternetConnectionPageViewModel();
        /// <summary>
        /// Created on the first switch to the disabled-app page, which is also when its handlers
        /// are attached.
        /// </summary>
        private DisabledAppPageViewModel _disabledAppPageViewModel;

        /// <summary>
        /// The last IsDisabled from the update manager. It is read on each sign-in and cleared on
        /// sign-out.
        /// </summary>
        private bool _appDisabled;
        private RelayCommand _menuItemCommand;

        public MainWindowViewModel(IBrirelorDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _updateManager = ServiceContainer.Instance.Resolve<IUpdateManager>();
            PostSignInPageViewModel = new PostSignInPageViewModel();
            // Attached here, once, for the window's lifetime; DeAttachHandlers detaches them.
            PostSignInPageViewModel.AttachHandlers();

            _accountManager.StateChanged += AccountManager_StateChanged;
            _updateManager.ForceDisableApp += UpdateManager_ForceDisableApp;

            // Until the account manager reports the first state.
            SelectPage(PageViews.FetchingDataPage);
        }

        #region Properties

        public PostSignInPageViewModel PostSignInPageViewModel { get; }

        /// <summary>
        /// The page shown; <see cref="CurrentPageViewModel"/> is its data. Both change together and
        /// raise one change of <see cref="CurrentPageViewModel"/>.
        /// </summary>
        public PageViews CurrentPage { get; private set; }

        public IPageViewModel CurrentPageViewModel { get; private set; }

        #endregion

        #region Page selection

        [MediatorMessageSink("SelectPageViewModel")]
        public void SelectPageViewModel(PageViews page)
        {
            // The sender may be on any thread, so the switch is queued on the window's dispatcher.
            _dispatcher.InvokeAsync(() => SelectPage(page));
        }

        private void AccountManager_StateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            _dispatcher.InvokeAsync(() =>
            {
                // States without a case leave the current page as it is.
                switch (e.State)
                {
                    case AccountManagerState.LoggedIn:
                        // Runs on every sign-in, even when the disabled-app page is what gets
                        // shown. For example, IsDisabled true arriving while signed out leaves the
                        // waiting page in place, and the next LoggedIn then selects
                        // DisabledAppPage.
                        PostSignInPageViewModel.InitUserSpecificFields();
                        SelectPage(_appDisabled ? PageViews.DisabledAppPage : PageViews.PostSignInPage);
                        break;
                    case AccountManagerState.LoggedOut:
                        // The update manager lifts the disabling on sign-out as well (its event finds no one signed in).
                        _appDisabled = false;
                        PostSignInPageViewModel.ResetFlagsToDefaults();
                        SelectPage(PageViews.WaitingForSignInPage);
                        break;
                    case AccountManagerState.NoInternetConnection:
                        SelectPage(PageViews.NoInternetConnectionPage);
                        break;
                    case AccountManagerState.GeneralError:
                        SelectPage(PageViews.GeneralErrorPage);
                        break;
                }
            });
        }

        /// <summary>
        /// A disabled app shows the disabled-app page in place of the signed-in page.
        /// </summary>
        private void UpdateManager_ForceDisableApp(object sender, ForceDisableAppArgs e)
        {
            _dispatcher.InvokeAsync(() =>
            {
                _appDisabled = e.IsDisabled;
                // While signed out only the flag is kept; the LoggedIn case applies it later.
                if (_accountManager.IsLoggedIn)
                {
                    SelectPage(_appDisabled ? PageViews.DisabledAppPage : PageViews.PostSignInPage);
                }
            });
        }

        private void SelectPage(PageViews page)
        {
            IPageViewModel pageViewModel;
            switch (page)
            {
                // The sign-in page value uses the trying-to-sign-in view model.
                case PageViews.SignInPage:
                    pageViewModel = _tryingToSignInPageViewModel;
                    break;
                case PageViews.NoInternetConnectionPage:
                    pageViewModel = _noInternetConnectionPageViewModel;
                    break;
                case PageViews.ProgressPage:
                    pageViewModel = _progressPageViewModel;
                    break;
                case PageViews.WaitingForSignInPage:
                    pageViewModel = _waitingForSignInPageViewModel;
                    break;
                case PageViews.GeneralErrorPage:
                    pageViewModel = _generalErrorPageViewModel;
                    break;
                case PageViews.PostSignInPage:
                    pageViewModel = PostSignInPageViewModel;
                    break;
                case PageViews.DisabledAppPage:
                    // Handlers are attached only on creation, so later switches reuse the attached
                    // instance.
                    if (_disabledAppPageViewModel == null)
                    {
                        _disabledAppPageViewModel = new DisabledAppPageViewModel();
                        _disabledAppPageViewModel.AttachHandlers();
                    }
                    pageViewModel = _disabledAppPageViewModel;
                    break;
                case PageViews.FetchingDataPage:
                // Any value without its own case falls back to the fetching page.
                default:
                    pageViewModel = _fetchinDataPageViewModel;
                    break;
            }

            _logger.LogInfo($"Page: {page}");
            CurrentPage = page;
            CurrentPageViewModel = pageViewModel;
            RaisePropertyChanged(nameof(CurrentPageViewModel));
        }

        #endregion

        #region Menu

        /// <summary>
        /// Before the menu opens: the items that the profile and the update settings decide.
        /// </summary>
        public void UpdateMenuItemsVisibility()
        {
            (CurrentPageViewModel as PostSignInPageViewModel)?.UpdateMenuItemsVisibility();
            (CurrentPageViewModel as DisabledAppPageViewModel)?.UpdateMenuItemsVisibility();
        }

        /// <summary>
        /// The menu's actions; the parameter is the action's id in <see cref="Constants"/>.
        /// </summary>
        public ICommand MenuItemCommand => _menuItemCommand ?? (_menuItemCommand = new RelayCommand(param =>
        {
            // A parameter that is not a string, or an unknown id, does nothing.
            switch (param as string)
            {
                case Constants.PREFERENCES:
                    DataModelFactory.MessageHub.Send(new OpenPreferencesRequestedMessage());
                    break;
                case Constants.ABOUT:
                    AboutCommand.Execute(null);
                    break;
                case Constants.SETUP_BRIRELOR:
                    HowItWorksCommand.Execute(null);
                    break;
                case Constants.CONTACT_SUPPORT:
                    ChatWithUsCommand.Execute(null);
                    break;
                case Constants.REPORT_PROBLEM:
                    ReportBugCommand.Execute(null);
                    break;
                case Constants.GET_DEBUG_LOGS:
                    // The report's zip with no text (report.txt and the log files), written into the
                    // reports folder, which then opens.
                    new ReportViewModel(null).GenerateReportFile(ReportViewModel.ReportsFolder);
                    Process.Start("explorer.exe", ReportViewModel.ReportsFolder);
                    break;
                case Constants.CHECK_FOR_UPDATE:
                    _updateManager.ShowCheckForUpdateWindow();
                    break;
                case Constants.SIGN_OUT:
                    // Update windows are closed before logout starts. LogoutAsync is not awaited,
                    // so the page changes later when the account manager reports LoggedOut.
                    _updateManager.CloseUpdateWindows(CloseUpdateOrigin.SignOut);
                    _ = _accountManager.LogoutAsync();
                    break;
                case Constants.RELAUNCH:
                    // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves
                    // the app running.
                    if (new RelaunchConfiramtionDialog().ShowDialog() == true)
                    {
                        ((BrirelorApp)Application.Current).Relaunch();
                    }
                    break;
                case Constants.QUIT:
                    QuitCommand.Execute(null);
                    break;
            }
        }));

        #endregion

        /// <summary>
        /// The main window was shown or hidden.
        /// </summary>
        public void OnVisibilityChange(bool isVisible)
        {
            // Forwarded whatever page is current, because the signed-in page's header follows the
            // window's visibility.
            PostSignInPageViewModel.OnVisibilityChange(isVisible);
            if (isVisible)
            {
                // An open notification closes when the app is opened.
                DataModelFactory.MessageHub.Send(new BrirelorWindowOpenedMessage());
            }
        }

        public void DeAttachHandlers()
        {
            _accountManager.StateChanged -= AccountManager_StateChanged;
            _updateManager.ForceDisableApp -= UpdateManager_ForceDisableApp;
            PostSignInPageViewModel.DeAttachHandlers();
            // The disabled-app page may never have been created, so its handlers are detached only
            // if it exists.
            _disabledAppPageViewModel?.DeAttachHandlers();
        }
    }
}
