/*
 * Code-behind for a page whose base type is declared in its XAML; clicking done closes the window
 * hosting the page.
 */
using System.Windows;
using SystemWindow = System.Windows.Window;

namespace Brirelor.UI.Views.Pages.BackgroundVoiceRemoval
{

    public partial class FinishedPage
    {
        public FinishedPage()
        {
            InitializeComponent();
        }

        void DoneButtonClick(object sender, RoutedEventArgs e)
        {
            SystemWindow.GetWindow(this).Close();
        }
    }
}
