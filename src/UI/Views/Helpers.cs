using System;
using System.Diagnostics;

namespace Brirelor.UI.Views
{
    /// <summary>
    /// Small helpers of the views: opening web pages and scaling voice energy to the level bars.
    /// </summary>
    public static class Helpers
    {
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
    }
}
