namespace Brirelor.BackEnd
{
    using RestSharp;

    /// <summary>
    /// A server request for the web client: the HTTP method and the endpoint.
    /// </summary>
    public class RequestInfo
    {
        public Method http_method { get; set; }
        public string endpoint { get; set; }

        /// <summary>
        /// Sent as the JSON body when set.
        /// </summary>
        public object body { get; set; }
    }
}
