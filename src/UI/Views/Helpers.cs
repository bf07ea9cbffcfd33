using System;
using System.Diagnostics;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using DryIoc;

namespace Brirelor.UI.Views
{
    /// <summary>
    /// Small helpers of the views: opening web pages, showing "how it works" and scaling voice energy
    /// to the level bars.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The parameter of the "how it works" command that asks to skip the first page.
        /// </summary>
        public const string SKIP_FIRST_PAGE = "SkipFirstPage";

        private static OnboardingWebViewWindow s_howItWorksWindow;

        /// <summary>
        /// Opens the address in the default browser (through the shell, as .NET does not by default).
        /// </summary>
        public static void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Scales an energy to the number of lit segments of a level bar with maxLevel segments:
        /// linear from low (none) to high (all), rounded up, so that any energy above low lights a
        /// segment. Below low the result is negative and above high it passes maxLevel; the bar
        /// clamps both.
        /// </summary>
        public static int EnergyToUiActivityConverter(int energy, int maxLevel, int low, int high)
        {
            return (int)Math.Ceiling((double)(energy - low) * maxLevel / (high - low));
        }

        /// <summary>
        /// Shows "how it works": the onboarding page (the program has no other such window), one at a
        /// time; a second call brings the open one to the front. The page has no first page of the
        /// app's own to skip, so skipFirstPage changes nothing.
        /// </summary>
        public static void ShowHowItWorksWindow(bool skipFirstPage)
        {
            if (s_howItWorksWindow == null)
            {
                var viewModel = new OnboardingWebViewViewModel(ServiceContainer.Instance.Resolve<IOnboardingInfoManager>());
                s_howItWorksWindow = new OnboardingWebViewWindow(viewModel);
                s_howItWorksWindow.Closed += (s, e) =>
                {
                    s_howItWorksWindow = null;
                    viewModel.Dispose();
                };
            }

            // The page may have hidden the window (do_hide_window).
            s_howItWorksWindow.Show();
            s_howItWorksWindow.Activate();
        }
    }
}
