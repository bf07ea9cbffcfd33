using Brirelor.Models;
using System;
using System.Diagnostics;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// One app's audio session on a device, timed as a call from its creation until End. The noise
    /// cancellation and mute times run while their state is on (told through OnNcStateChanged and
    /// OnMuteStateChanged) and the call has not ended.
    /// </summary>
    public class AudioDeviceSession : IAudioDeviceSession
    {
        private readonly Stopwatch _call = Stopwatch.StartNew();
        private readonly Stopwatch _nc = new Stopwatch();
        private readonly Stopwatch _mute = new Stopwatch();

        public AudioDeviceSession(IAppInfo appInfo, bool ncState, uint? userId, uint? teamId)
        {
            AppInfo = appInfo;
            UserId = userId;
            TeamId = teamId;
            OnNcStateChanged(ncState);
        }

        public IAppInfo AppInfo { get; }

        public TimeSpan CallDuration => _call.Elapsed;

        public TimeSpan TalkTimeDuration { get; set; }

        public TimeSpan NCDuration => _nc.Elapsed;

        public TimeSpan MuteDuration => _mute.Elapsed;

        public uint? UserId { get; }

        public uint? TeamId { get; }

        public void OnNcStateChanged(bool ncState)
        {
            Switch(_nc, ncState);
        }

        public void OnMuteStateChanged(bool muted)
        {
            Switch(_mute, muted);
        }

        /// <summary>
        /// Stops every time; later state changes count no more.
        /// </summary>
        public void End()
        {
            _call.Stop();
            _nc.Stop();
            _mute.Stop();
        }

        private void Switch(Stopwatch stopwatch, bool on)
        {
            if (on && _call.IsRunning)
            {
                stopwatch.Start();
            }
            else
            {
                stopwatch.Stop();
            }
        }
    }
}
