/*
 * Confirmation dialog whose button sets a true dialog result, which also closes the window when it
 * is shown modally.
 */
using System.Windows;

namespace Brirelor.UI.Views.Windows
{
    public partial class RelaunchConfiramtionDialog : Window
    {
        public RelaunchConfiramtionDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
