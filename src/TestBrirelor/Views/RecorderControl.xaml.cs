namespace Brirelor.TestBrirelor.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Defines the <see cref="RecorderControl" />
    /// </summary>
    public partial class RecorderControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderControl"/> class.
        /// </summary>
        public RecorderControl()
        {
            // Loads the XAML markup, which declares no content for this control.
            this.InitializeComponent();
        }
    }
}
