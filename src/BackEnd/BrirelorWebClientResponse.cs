namespace Brirelor.BackEnd
{
    /// <summary>
    /// Reply of the web client: the common envelope with the payload in data.
    /// </summary>
    public class BrirelorWebClientResponse<T> : BrirelorSDKResponse<T>
    {
    }
}
