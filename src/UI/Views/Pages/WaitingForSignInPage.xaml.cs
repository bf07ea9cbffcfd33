/*
 * Code-behind for a WPF page; it does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages;

public partial class WaitingForSignInPage : Page
{
    public WaitingForSignInPage()
    {
        InitializeComponent();
    }
}
