namespace Brirelor.Models
{
    /// <summary>
    /// None is 0, the type of a status message that has not been given one.
    /// </summary>
    public enum StatusMessageType
    {
        None
    }
}
