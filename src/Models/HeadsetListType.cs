namespace Brirelor.Models
{
    /// <summary>
    /// One row of a stored headset system list; InterfaceName is kept lowercased.
    /// </summary>
    public class HeadsetListType
    {
        public string InterfaceName { get; set; }
    }
}
