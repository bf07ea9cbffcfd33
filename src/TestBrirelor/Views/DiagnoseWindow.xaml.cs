using System.Windows;

namespace Brirelor.TestBrirelor.Views
{
    /// <summary>
    /// Interaction logic for DiagnoseWindow.xaml
    /// </summary>
    public partial class DiagnoseWindow : Window
    {
        /// <summary>
        /// The code-behind only loads the XAML. The window has no logic here.
        /// </summary>
        public DiagnoseWindow()
        {
            InitializeComponent();
        }
    }
}
