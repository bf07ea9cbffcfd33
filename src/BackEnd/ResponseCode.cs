namespace Brirelor.BackEnd
{
    /// <summary>
    /// API result code of a server reply; None is 0, the value of a reply without a code.
    /// </summary>
    public enum ResponseCode
    {
        None
    }
}
