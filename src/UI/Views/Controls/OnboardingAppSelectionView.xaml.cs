/*
 * Code-behind whose constructor only builds the control's XAML-defined visual tree.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls
{
    public partial class OnboardingAppSelectionView : UserControl
    {
        public OnboardingAppSelectionView()
        {
            InitializeComponent();
        }
    }
}
