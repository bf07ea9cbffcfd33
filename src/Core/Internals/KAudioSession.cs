using Brirelor.Models;
using System;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The states of a stream session of the engine.
    /// </summary>
    public enum KStreamSessionState
    {
        KSessionClosed,
        KSessionOpened,
        KSessionStarted,
        KSessionStopped
    }

    /// <summary>
    /// One stream session of the engine on a device: its id, the device it uses, the model it runs
    /// and its noise-cancellation state. KStateChanged is raised when KState changes.
    /// </summary>
    public class KAudioSession
    {
        private KStreamSessionState _kState;

        public event EventHandler<KStreamSessionState> KStateChanged;

        public KAudioSession(uint sessionId, IAudioDevice usedDevice, bool ncState)
        {
            SessionId = sessionId;
            UsedDevice = usedDevice;
            NCState = ncState;
            _kState = KStreamSessionState.KSessionOpened;
        }

        public uint SessionId { get; }

        public IAudioDevice UsedDevice { get; }

        public string SDKModelName { get; set; }

        public bool NCState { get; internal set; }

        public KStreamSessionState KState
        {
            get => _kState;
            internal set
            {
                if (_kState != value)
                {
                    _kState = value;
                    KStateChanged?.Invoke(this, value);
                }
            }
        }
    }
}
