/*
 * Code-behind for a page whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using Brirelor.UI;

namespace Brirelor.UI.Views.Pages.BackgroundVoiceRemoval
{
    public partial class DeviceSelectionPage : Page
    {
        public DeviceSelectionPage()
        {
            InitializeComponent();
        }
    }
}
