using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for TrialModeControl.xaml
    /// </summary>
    public partial class TrialModeControl : UserControl {
        /// <summary>
        /// This trial plan panel has no code-behind logic, so its content is defined in XAML.
        /// </summary>
        public TrialModeControl() {
            InitializeComponent();
        }
    }
}
