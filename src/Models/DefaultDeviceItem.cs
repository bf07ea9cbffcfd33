namespace Brirelor.Models
{
    /// <summary>
    /// The "system default" entry of a device list.
    /// </summary>
    public static class DefaultDeviceItem
    {
        /// <summary>
        /// The name a device is shown with: as the default entry "Default - &lt;name&gt;", otherwise
        /// its own name.
        /// </summary>
        public static string ChangeDisplayNameFn(bool isDefault, string name)
        {
            return isDefault ? $"Default - {name}" : name;
        }
    }
}
