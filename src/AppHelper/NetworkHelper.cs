using System.Net.NetworkInformation;

namespace Brirelor.AppHelper
{
    public static class NetworkHelper
    {
        /// <summary>
        /// True when any network connection is up.
        /// </summary>
        public static bool NetworkAvailability => NetworkInterface.GetIsNetworkAvailable();
    }
}
