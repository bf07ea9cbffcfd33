/*
 * Shows application information bound to a new AboutControlViewModel; the OK button only closes
 * the window.
 */
using System.Windows;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            DataContext = new AboutControlViewModel();
            
            OkButton.Click += (sender, e) => Close();
        }
    }
}
