/*
 * The try-again command resolves the account manager when it runs and requests login, passing a
 * URL opener for it to call.
 */
using System.Windows.Input;
using DryIoc;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Views;

namespace Brirelor.UI.ViewModels
{
    public class WaitingForSignInPageViewModel : BindableBase, IPageViewModel
    {
        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility();

        public WaitingForSignInPageViewModel()
        {

        }

        private RelayCommand _tryAgainCommand;
        public ICommand TryAgainCommand => _tryAgainCommand
            ?? (_tryAgainCommand = new RelayCommand((param) =>
            {
                StartSetup();
            }
            ));

        private void StartSetup()
        {
            var accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            // The account manager decides which URL the opener receives.
            accountManager.RequestLogin(Helpers.OpenUrl);
        }
    }
}
