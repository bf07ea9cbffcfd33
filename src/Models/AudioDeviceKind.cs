namespace Brirelor.Models
{
    /// <summary>
    /// ToString() names LiteDB collections and hub keys, and the numeric value is passed to the
    /// virtual driver as the direction, so names and order must stay as they are.
    /// </summary>
    public enum AudioDeviceKind
    {
        Microphone,
        Speaker,
        Unspecifyed
    }
}
