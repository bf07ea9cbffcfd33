using System.Windows.Controls;

namespace Brirelor.TestBrirelor.Views
{
    /// <summary>
    /// Interaction logic for ErrorControl.xaml
    /// </summary>
    public partial class ErrorControl : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML. The control has no logic here.
        /// </summary>
        public ErrorControl()
        {
            InitializeComponent();
        }
    }
}
