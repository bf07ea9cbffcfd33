namespace Brirelor.BackEnd
{
    using RestSharp;

    /// <summary>
    /// Asks for the notification configs of the signed-in user (a list of <see cref="NotificationResponse"/>).
    /// </summary>
    public class FetchNotificationsRequestInfo : RequestInfo
    {
        public FetchNotificationsRequestInfo()
        {
            http_method = Method.GET;
            endpoint = "/notifications";
        }
    }
}
