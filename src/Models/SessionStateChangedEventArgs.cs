/*
 * Event arguments for an audio session state change; SessionState defaults to expired until it is
 * set, alongside a disconnect flag and app info.
 */
using System;
using Shared.Interops.IMMDeviceAPI;

namespace Brirelor.Models
{
    public class SessionStateChangedEventArgs : EventArgs
    {
        public AudioSessionState SessionState { get; set; } = AudioSessionState.AudioSessionStateExpired;
        public bool Disconnected { get; set; }
        public IAppInfo AppInfo { get; set; }
    }
}
