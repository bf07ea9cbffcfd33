/*
 * View model for the page shown while sign-in is tried. Its retry command reports a try-again
 * analytics event, then starts a new login through the account manager resolved from the service
 * container.
 */
using System.Windows.Input;
using MVVMFoundation;
using Brirelor.Analytics;
using Shared.Analytics;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.UI.ViewModels
{
    internal class TryingToSignInPageViewModel : BindableBase, IPageViewModel
    {
        RelayCommand _tryAgainCommand;

        public TryingToSignInPageViewModel()
        {
            
        }

        private void TryAgain()
        {
            AnalyticsFactory.Instance.Report(AnalyticEventComposer.TryAgainEvent());
            // The login call is not awaited, so the command returns at once and the account
            // manager handles the outcome.
            ServiceContainer.Instance.Resolve<IAccountManager>().LoginAsync();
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
