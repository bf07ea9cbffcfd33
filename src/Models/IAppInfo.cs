namespace Brirelor.Models
{
    /// <summary>
    /// The application behind an audio session. PID identifies a call; IsFiltered marks an app
    /// preferred as the main call.
    /// </summary>
    public interface IAppInfo
    {
        string ExeName { get; }

        string DisplayName { get; }

        uint PID { get; }

        bool IsFiltered { get; }
    }
}
