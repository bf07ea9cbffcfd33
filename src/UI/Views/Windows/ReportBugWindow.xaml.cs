using System.Windows;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Report a problem: the user's own report (the menu), or one that a window prepared
    /// (<see cref="Show(ReportViewModel)"/>).
    /// </summary>
    public partial class ReportBugWindow : Window
    {
        public ReportBugWindow() : this(new ReportViewModel(null))
        {
        }

        private ReportBugWindow(ReportViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Opens a report window for the prepared report.
        /// </summary>
        public static void Show(ReportViewModel viewModel)
        {
            new ReportBugWindow(viewModel).Show();
        }

        // Shown with Show(), where IsCancel closes nothing.
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
