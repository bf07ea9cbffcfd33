namespace Brirelor.Models
{
    /// <summary>
    /// None is 0, the code of a state change reported without an error.
    /// </summary>
    public enum AccountManagerErrorCode
    {
        None
    }
}
