using System;
using System.Windows;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Closes the window when the user signs in or out while it is open; other account states
    /// (no internet, errors) leave it open. It holds itself through the account manager's event
    /// until the window has closed, so the caller may discard it.
    /// </summary>
    public class CloseOnLoginLogoutBehavior
    {
        private readonly Window _window;
        private readonly IAccountManager _accountManager;
        private bool _wasLoggedIn;

        public CloseOnLoginLogoutBehavior(Window window)
        {
            _window = window;
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            _wasLoggedIn = _accountManager.IsLoggedIn;
            _accountManager.StateChanged += AccountManager_StateChanged;
            _window.Closed += Window_Closed;
        }

        /// <summary>
        /// Raised on the account manager's thread: the window is closed on its own.
        /// </summary>
        private void AccountManager_StateChanged(object sender, AccountManagerStateChangedEventArgs e)
        {
            if (e.State != AccountManagerState.LoggedIn && e.State != AccountManagerState.LoggedOut)
                return;

            var isLoggedIn = e.State == AccountManagerState.LoggedIn;
            if (isLoggedIn == _wasLoggedIn)
                return;

            _wasLoggedIn = isLoggedIn;
            _window.Dispatcher.InvokeAsync(_window.Close);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _accountManager.StateChanged -= AccountManager_StateChanged;
            _window.Closed -= Window_Closed;
        }
    }
}
