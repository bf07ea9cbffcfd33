/*
 * Event data describing an audio session's state change, carrying its disconnect flag, session
 * state and associated application info.
 */
using Brirelor.Models;
using System;

namespace Brirelor.Core.Internals
{
    using Shared.Interops.IMMDeviceAPI;
    public class SessionStateChangedEventArgs : EventArgs
    {
        public bool Disconnected { get; set; } = false;
        public AudioSessionState SessionState { get; set; } = AudioSessionState.AudioSessionStateExpired;
        public IAppInfo AppInfo { get; set; }
    }
}
