/*
 * Code-behind for the diagnose app control; the constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Controls
{
    public partial class DiagnoseAppControl : UserControl
    {
        public DiagnoseAppControl()
        {
            this.InitializeComponent();
        }
    }
}
