namespace Brirelor.Models
{
    /// <summary>
    /// FqdnBasedInstallId tells whether the fully qualified machine name identifies the
    /// installation.
    /// </summary>
    public interface ILoginHelper
    {
        LoginMode LoginMode { get; }

        bool FqdnBasedInstallId { get; }
    }
}
