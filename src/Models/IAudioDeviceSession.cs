using System;

namespace Brirelor.Models
{
    /// <summary>
    /// One app's audio session on a device, as a call. UserId and TeamId are null when no user was
    /// signed in.
    /// </summary>
    public interface IAudioDeviceSession
    {
        IAppInfo AppInfo { get; }

        TimeSpan CallDuration { get; }

        /// <summary>
        /// Written by the talk-time calculator.
        /// </summary>
        TimeSpan TalkTimeDuration { get; set; }

        TimeSpan NCDuration { get; }

        TimeSpan MuteDuration { get; }

        uint? UserId { get; }

        uint? TeamId { get; }
    }
}
