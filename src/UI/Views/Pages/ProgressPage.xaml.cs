/*
 * Code-behind for a WPF page whose whole appearance is declared in XAML.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages;

public partial class ProgressPage : Page
{
    public ProgressPage()
    {
        InitializeComponent();
    }
}
