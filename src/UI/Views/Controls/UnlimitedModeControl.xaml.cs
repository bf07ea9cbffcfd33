/*
 * Constructs the control by loading its XAML markup via InitializeComponent, with no further logic
 * in the code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for UnlimitedModeControl.xaml
    /// </summary>
    public partial class UnlimitedModeControl : UserControl {
        public UnlimitedModeControl() {
            InitializeComponent();
        }
    }
}
