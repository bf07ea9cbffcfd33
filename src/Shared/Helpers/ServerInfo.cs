namespace Shared.Helpers
{
    /// <summary>
    /// A server address and the token sent with every request to it.
    /// </summary>
    public class ServerInfo
    {
        public string url { get; set; }
        public string stoken { get; set; }
    }
}
