/*
 * Code-behind for a WPF page that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages;

public partial class DisabledAppPage : Page
{
    public DisabledAppPage()
    {
        InitializeComponent();
    }
}
