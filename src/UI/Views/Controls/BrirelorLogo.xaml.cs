using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for BrirelorLogo.xaml
    /// </summary>
    public partial class BrirelorLogo : UserControl {
        /// <summary>
        /// The logo has no code-behind logic, so all of its content is defined in XAML.
        /// </summary>
        public BrirelorLogo() {
            InitializeComponent();
        }
    }
}
