/*
 * Loads the control's XAML markup through InitializeComponent; the code-behind adds no behavior
 * beyond constructing the component.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for ProcessProgress.xaml
    /// </summary>
    public partial class ProcessProgress : UserControl {
        public ProcessProgress() {
            InitializeComponent();
        }
    }
}
