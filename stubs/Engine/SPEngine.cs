// Stand-in for the noise-cancellation engine (native, Windows only), which processes the microphone
// and speaker streams with the models it is given and is driven through ISPEngine. This plain
// stand-in never processes audio and never claims to: it keeps the models, sessions, model names and
// features it is told (so the program's stream processor, model selector and call monitors run), it
// reports no energies and no notifications, has no statistics of a session and records nothing
// (StartRecording answers S_FALSE). It is compiled into the program (src/Brirelor.csproj links this
// file), since it implements the program's interface.

using Shared.Interops;
using System.Collections.Generic;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The engine stand-in.
    /// </summary>
    internal class SPEngine : ISPEngine
    {
        private class Session
        {
            public EnStreamDirection Dir;
            public string DeviceId;
            public string ModelName;
            public SPFeature Features;
        }

        private readonly object _sync = new object();
        private readonly Dictionary<uint, Session> _sessions = new Dictionary<uint, Session>();
        private readonly List<SPSDKModel> _models = new List<SPSDKModel>();
        private uint _lastSessionId;

        /// <summary>
        /// No frame is processed, so no energies are reported: no handler is kept.
        /// </summary>
        public event DelegateDataChanged DataChanged { add { } remove { } }

        public event DelegateNotify Notify { add { } remove { } }

        public HRESULT LoadModels(List<SPSDKModel> models, FrameDurationFilterConfig filterConfig, RingtoneModel ringtoneModel)
        {
            lock (_sync)
            {
                _models.Clear();
                _models.AddRange(models);
            }
            return HRESULT.S_OK;
        }

        public uint OpenSession(EnStreamDirection dir, string deviceId, uint samplesPerSec)
        {
            lock (_sync)
            {
                _sessions[++_lastSessionId] = new Session { Dir = dir, DeviceId = deviceId };
                return _lastSessionId;
            }
        }

        public void CloseSession(uint sesId)
        {
            lock (_sync)
            {
                _sessions.Remove(sesId);
            }
        }

        /// <summary>
        /// S_FALSE for an unknown session or a model that was not loaded.
        /// </summary>
        public HRESULT SetModel(uint sesId, string modelName)
        {
            lock (_sync)
            {
                if (!_sessions.TryGetValue(sesId, out var session) || !_models.Exists(m => m.Name == modelName))
                {
                    return HRESULT.S_FALSE;
                }
                session.ModelName = modelName;
                return HRESULT.S_OK;
            }
        }

        public HRESULT SetFeatures(uint sesId, SPFeature features)
        {
            lock (_sync)
            {
                if (!_sessions.TryGetValue(sesId, out var session))
                {
                    return HRESULT.S_FALSE;
                }
                session.Features = features;
                return HRESULT.S_OK;
            }
        }

        /// <summary>
        /// The features the session was last told (none for an unknown session).
        /// </summary>
        public SPFeature GetFeatures(uint sesId)
        {
            lock (_sync)
            {
                return _sessions.TryGetValue(sesId, out var session) ? session.Features : SPFeature.SP_FEATURE_NONE;
            }
        }

        public string GetSessionStats(uint sesId) => string.Empty;

        public HRESULT StartRecording(EnStreamDirection dir, string source, string beforeNc, string afterNc, string sink) => HRESULT.S_FALSE;

        public HRESULT StopRecording(EnStreamDirection dir) => HRESULT.S_FALSE;

        public void Dispose()
        {
            lock (_sync)
            {
                _sessions.Clear();
            }
        }
    }
}
