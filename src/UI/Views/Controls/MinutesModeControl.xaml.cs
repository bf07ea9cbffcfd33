/*
 * Loads the control's XAML markup through InitializeComponent and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls {
    /// <summary>
    /// Interaction logic for MinutesModeControl.xaml
    /// </summary>
    public partial class MinutesModeControl : UserControl {
        public MinutesModeControl() {
            InitializeComponent();
        }
    }
}
