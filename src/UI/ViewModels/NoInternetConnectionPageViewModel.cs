/*
 * View model for a no-connection page. Its retry command shows the progress page, restarts the
 * account flow and arms a timer. When the timer fires, the account manager's state is checked
 * again. If there is still no internet connection, the mediator is asked to show this page again.
 * Otherwise nothing happens, and whatever page the account flow chose stays shown.
 */
using MVVMFoundation;
using Brirelor.Models;
using System.Windows.Input;
using Brirelor.AppHelper;
using System.Threading.Tasks;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.UI.ViewModels
{
    internal class NoInternetConnectionPageViewModel : BindableBase, IPageViewModel
    {
        RelayCommand _tryAgainCommand;
        object lockobj = new object();
        TimerHelper timer = new TimerHelper();

        public NoInternetConnectionPageViewModel()
        {
            IAccountManager accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            // The timer is set for a single 3000-interval run per Start rather than repeating, so
            // each retry gets one recheck.
            timer.Interval = 3000;
            timer.AutoReset = false;
            timer.Elapsed += (sender, eventArgs) => 
            {
                // The lock keeps the state check and the page switch together, so two elapsed
                // handlers cannot interleave.
                lock (lockobj)
                {
                    if (accountManager.State == AccountManagerState.NoInternetConnection)
                    {
                        Mediator.Instance.NotifyColleagues<PageViews>("SelectPageViewModel", PageViews.NoInternetConnectionPage);
                    }
                }
            };
        }

        private void TryAgain()
        {
            IAccountManager accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            // Starting the timer first means the recheck happens a fixed time after this call,
            // however long the retry below takes.
            timer.Start();
            Mediator.Instance.NotifyColleagues<PageViews>("SelectPageViewModel", PageViews.ProgressPage);
            // Without a stored secret, a new installation is created on a separate task. Otherwise
            // the existing account's profile is fetched, and that call's result is not awaited.
            if (!accountManager.HasSecret)
            {
                new Task(accountManager.CreateInstallation).Start();
            }
            else
            {
                accountManager.FetchUserProfileInfoAsync();
            }
        }

        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility();

        public ICommand TryAgainCommand
        {
            get
            {
                return _tryAgainCommand ?? (_tryAgainCommand = new RelayCommand(
                           param =>
                           {
                               TryAgain();
                           }));
            }
        }
    }
}
