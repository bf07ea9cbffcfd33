/*
 * Shows the trial-expired window, whose Learn More button opens a web page and then closes the
 * window.
 */
using System.Windows;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Trial expiration window interaction logic
    /// </summary>
    public partial class TrialExpirationWindow : Window
    {
        public TrialExpirationWindow()
        {
            InitializeComponent();
            // The handler is attached after InitializeComponent, which creates the LearnMore
            // button.
            LearnMore.Click += LearnMore_Click;
        }

        private void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            Helpers.OpenUrl("https://www.vendor.example/trial-ended");
            Close();
        }
    }
}
