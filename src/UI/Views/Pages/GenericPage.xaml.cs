/*
 * Code-behind for a WPF page; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages;

public partial class GenericPage : Page
{
    public GenericPage()
    {
        InitializeComponent();
    }
}
