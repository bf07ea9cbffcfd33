namespace Brirelor.BackEnd
{
    using RestSharp;

    /// <summary>
    /// Envelope shared by server replies: code holds the API result and http_code the HTTP status.
    /// </summary>
    public class BrirelorSDKResponseBase
    {
        public ResponseCode code { get; set; }
        public string error_code { get; set; }
        public string message { get; set; }
        public System.Net.HttpStatusCode http_code { get; set; }
        public string req_id { get; set; }
    }

    /// <summary>
    /// Every payload sits in the data property, whatever the server names it.
    /// </summary>
    public class BrirelorSDKResponse<T> : BrirelorSDKResponseBase
    {
        // Using "data" field is VERY important.
        // Having different field names for different responses does not work 
        // (for example: response, result, etc.) since the business logic counts
        // on this predefined structure in some places.
        // So whatever the field name is, the value will be assigned to the same object of type "T".
        public T data { get; set; }
    }
}

namespace Shared.Helpers
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Settings shared by the clients of the back end: request timeouts (milliseconds, as
    /// RestClient.Timeout takes them) and the User-Agent header.
    /// </summary>
    public static class BackEndHelper
    {
        public const int ANALYTIC_REQUEST_TIMEOUT = 30000;

        public const int REQUEST_TIMEOUT = 30000;

        /// <summary>
        /// For example "Brirelor/1.0.0.0 (Microsoft Windows 10.0.19045)".
        /// </summary>
        public static string GetHTTPUserAgent()
        {
            return $"Brirelor/{EnvHelper.BrirelorVersion} ({RuntimeInformation.OSDescription})";
        }
    }
}
