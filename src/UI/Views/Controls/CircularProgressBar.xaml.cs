using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls
{
    /// <summary>
    /// The busy ring of the progress page.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
