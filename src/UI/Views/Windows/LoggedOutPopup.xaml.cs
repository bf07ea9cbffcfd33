/*
 * Shows a popup for a logged-out user and runs the view model's sign-in only when the popup closes
 * through its sign-in button. Every other way of closing counts as an exit.
 */
using System.ComponentModel;
using System.Windows;
using Brirelor.Models;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Interaction logic for LoggedOutPopup.xaml
    /// </summary>
    public partial class LoggedOutPopup : Window
    {
        private LoggedOutPopupViewModel _viewModel;
        private CloseLoggedOutPopupOrigin _closeOrigin;
        public LoggedOutPopup(LoggedOutPopupViewModel viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
            _closeOrigin = CloseLoggedOutPopupOrigin.Exit;
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            _closeOrigin = CloseLoggedOutPopupOrigin.SignIn;
            Close();
        }

        /// <summary>
        /// The origin goes back to Exit after each closing pass, so a later close can't trigger
        /// sign-in again unless the button is pressed again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if(_closeOrigin == CloseLoggedOutPopupOrigin.SignIn)
            {
                _viewModel.SignIn();
            }
            _closeOrigin = CloseLoggedOutPopupOrigin.Exit;
            base.OnClosing(e);
        }
    }
}
