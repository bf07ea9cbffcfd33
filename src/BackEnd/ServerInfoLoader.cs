using Brirelor.AppHelper;
using Brirelor.Properties;
using Shared.Helpers;

namespace Brirelor.BackEnd
{
    /// <summary>
    /// Addresses of the back end, read on every use so that a changed setting takes effect at once.
    /// The server address is the appSettings value "BackEndUrl" of the program's config file
    /// (Brirelor.dll.config) when it sets one, else <see cref="Settings.BackEndUrl"/>. The token
    /// of both is this installation's id (<see cref="InstallationID.ID"/>).
    /// </summary>
    public class ServerInfoLoader
    {
        public static ServerInfoLoader Instance { get; } = new ServerInfoLoader();

        /// <summary>
        /// The server address without a trailing slash, e.g. "https://www.vendor.example".
        /// </summary>
        public string BackEndUrl =>
            AppConfigHelper.GetConfigStringValue(nameof(Settings.BackEndUrl), Settings.Default.BackEndUrl).TrimEnd('/');

        /// <summary>
        /// Base of the API requests that the web client sends (RequestInfo.endpoint is relative to it).
        /// </summary>
        public ServerInfo BrirelorSDKInfo => new ServerInfo { url = BackEndUrl + "/api/v1", stoken = InstallationID.ID };

        /// <summary>
        /// Where the analytics sender posts its events (url + "/store", stoken sent as Authorization).
        /// </summary>
        public ServerInfo AnalyticsInfo => new ServerInfo { url = BackEndUrl, stoken = InstallationID.ID };
    }
}
