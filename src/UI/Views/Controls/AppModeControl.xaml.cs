/*
 * Code-behind for the app mode control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls
{
    public partial class AppModeControl : UserControl
    {
        public AppModeControl()
        {
            this.InitializeComponent();
        }
    }
}
