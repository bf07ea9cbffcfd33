/*
 * Tells the user a certificate is invalid and lets them file a report with a preset source and
 * text.
 */
using System.Windows;
using Brirelor.Properties;
using Brirelor.UI.ViewModels;
using Shared.Analytics;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Interaction logic for InvalidCertificationWindow.xaml
    /// </summary>
    public partial class InvalidCertificationWindow : Window
    {
        public InvalidCertificationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult to true after opening the report window closes this window; that
        /// setter requires the window to have been shown with ShowDialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var reportViewModel = new ReportViewModel(ReportSource.InvalidCertification, null, Brirelor.Properties.Resources.InvalidCertificateReport);
            ReportBugWindow.Show(reportViewModel);
            DialogResult = true;
        }
    }
}
