/*
 * View model for a general error page. Its retry command asks the mediator to switch the shown
 * page back to the sign-in page. Menu item visibility is a fresh default instance.
 */
using System.Windows.Input;
using MVVMFoundation;
using Brirelor.Models;

namespace Brirelor.UI.ViewModels
{
    internal class GeneralErrorPageViewModel : BindableBase, IPageViewModel
    {
        RelayCommand _tryAgainCommand;

        public GeneralErrorPageViewModel()
        {
            
        }

        private void TryAgain()
        {
            Mediator.Instance.NotifyColleagues<PageViews>("SelectPageViewModel", PageViews.SignInPage);
        }

        public MenuItemsVisibility MenuItemsVisibility { get; } = new MenuItemsVisibility();

        public ICommand TryAgainCommand
        {
            get
            {
                // The command is built on first read and cached, so every binding gets the same
                // instance.
                return _tryAgainCommand ?? (_tryAgainCommand = new RelayCommand(
                           param =>
                           {
                               TryAgain();
                           }));
            }
        }
    }
}
