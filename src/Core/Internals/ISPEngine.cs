using Shared.Interops;
using System;
using System.Collections.Generic;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// The noise-cancellation engine (native) as the stream processor drives it: it loads the
    /// models, opens one session per stream, runs on each the model and the features it is told,
    /// taps a direction for recordings, and calls back with the energies of each frame
    /// (DataChanged) and with its notifications (Notify).
    /// </summary>
    public interface ISPEngine : IDisposable
    {
        event DelegateDataChanged DataChanged;

        event DelegateNotify Notify;

        HRESULT LoadModels(List<SPSDKModel> models, FrameDurationFilterConfig filterConfig, RingtoneModel ringtoneModel);

        /// <summary>
        /// Returns the id of the new session.
        /// </summary>
        uint OpenSession(EnStreamDirection dir, string deviceId, uint samplesPerSec);

        void CloseSession(uint sesId);

        HRESULT SetModel(uint sesId, string modelName);

        HRESULT SetFeatures(uint sesId, SPFeature features);

        /// <summary>
        /// The engine's statistics of the session ("key:value,…" pairs); empty when it has none.
        /// </summary>
        string GetSessionStats(uint sesId);

        HRESULT StartRecording(EnStreamDirection dir, string source, string beforeNc, string afterNc, string sink);

        HRESULT StopRecording(EnStreamDirection dir);
    }
}
