using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for BrirelorBrand.xaml
    /// </summary>
    public partial class BrirelorBrand : UserControl {
        /// <summary>
        /// The brand control's visuals and behaviour are defined entirely in its XAML.
        /// </summary>
        public BrirelorBrand() {
            InitializeComponent();
        }
    }
}
