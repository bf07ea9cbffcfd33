/*
 * Prompt window that, when Submit is clicked, copies the typed password into its view model, sets
 * a true dialog result and closes.
 */
using System.Windows;

namespace Brirelor.UI.Views.Windows {
    public partial class ProxyCredentialsPromptWindow : Window
    {
        public ProxyCredentialsPromptWindow()
        {
            InitializeComponent();

            Submit.Click += (sender, e) =>
            {
                ((ViewModels.ProxyCredentialsPromptViewModel)DataContext).Password = PasswordInput.Password;
                this.DialogResult = true;
                this.Close();
            };
        }
    }
}
