/*
 * Code-behind for a page whose constructor only loads its XAML-defined content.
 */
using Brirelor.UI;
using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages.BackgroundVoiceRemoval
{
    public partial class AnalyzerPage : Page
    {
        public AnalyzerPage()
        {
            InitializeComponent();
        }
    }
}
