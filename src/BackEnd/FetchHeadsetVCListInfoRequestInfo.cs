namespace Brirelor.BackEnd
{
    using RestSharp;

    /// <summary>
    /// Asks for the location and checksum of the headset system lists file.
    /// </summary>
    public class FetchHeadsetVCListInfoRequestInfo : RequestInfo
    {
        public FetchHeadsetVCListInfoRequestInfo()
        {
            http_method = Method.GET;
            endpoint = "/headset_vc/lists_info";
        }
    }
}
