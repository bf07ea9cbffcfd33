/*
 * Code-behind for a page that loads its XAML content and, when the learn-more link is clicked,
 * opens the URL taken from UrlProvider.
 */
using Brirelor.UI;
using Shared.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace Brirelor.UI.Views.Pages.BackgroundVoiceRemoval
{
    public partial class IntroductionPage : Page
    {
        public IntroductionPage()
        {
            InitializeComponent();
        }

        private void LearnMore_Clicked(object sender, RoutedEventArgs e)
        {
            Helpers.OpenUrl(UrlProvider.GetPNCLearnMoreUrl);
        }
    }
}
