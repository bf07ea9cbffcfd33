/*
 * Displays an assertion from the supplied AssertViewModel, which becomes the data context and is
 * also kept in a field; a close button shuts the window.
 */
using System.Windows;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    public partial class AssertWindow
    {
        AssertViewModel _viewModel;

        public AssertWindow(AssertViewModel assertViewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = assertViewModel;
        }

        // Shown with Show(), where IsCancel closes nothing.
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
