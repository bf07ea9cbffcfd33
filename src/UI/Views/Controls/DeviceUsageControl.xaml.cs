/*
 * Code-behind for the device usage control, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Controls
{
    public partial class DeviceUsageControl : UserControl
    {
        public DeviceUsageControl()
        {
            InitializeComponent();
        }
    }
}
