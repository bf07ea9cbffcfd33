/*
 * Shared base for call monitors. It holds the device list and logger, tracks whether message-hub
 * handlers are registered, and posts call started and ended messages to the hub. It also looks up
 * an analytics stream id and trims per-call duration totals that exceed the call length.
 * Subclasses register their own handlers and set _handlersAttached, and DeattachHandlers undoes
 * that registration. NormalizeDurations edits the NoiseStats and model dictionary in place, so it
 * belongs after a call's counters stop changing and before its stats are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DryIoc;
using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using Shared.Analytics;

namespace Brirelor.CallSummary
{
    public abstract class CallMonitor : BindableBase
    {
        /// <summary>
        /// Overshoot in whole seconds that still passes the assertions below; a larger overshoot
        /// trips the assert but is still trimmed.
        /// </summary>
        protected const int ACCEPTABLE_THRESHOLD_SEC = 3;

        /// <summary>
        /// Resolved from the container as the field initializer runs, before the constructor body.
        /// </summary>
        protected readonly IAssertHelper _assertHelper = ServiceContainer.Instance.Resolve<IAssertHelper>();
        protected readonly ILogger _logger;
        
        protected readonly ICollection<DeviceViewModel> _allDevices;

        /// <summary>
        /// Set by a subclass once it registers on the message hub; DeattachHandlers clears it, so
        /// repeated detach calls do nothing.
        /// </summary>
        protected bool _handlersAttached;

        protected CallMonitor(ICollection<DeviceViewModel> allDevices, ILogger logger)
        {
            _logger = logger;
            _allDevices = allDevices;
        }

        public void DeattachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            // Drops every hub registration made for this instance in one call.
            DataModelFactory.MessageHub.UnRegisterAll(this);

            _handlersAttached = false;
        }

        protected void SendCallStartedMessage(AudioDeviceKind kind, string displayName, bool isFirstCall)
        {
            DataModelFactory.MessageHub.Send(new CallStartedMessage(kind, displayName, isFirstCall));
        }

        protected void SendCallEndedMessage(AudioDeviceKind kind, string displayName)
        {
            DataModelFactory.MessageHub.Send(new CallEndedMessage(kind, displayName));
        }

        /// <summary>
        /// Polls the traffic events manager for the best stream of this kind within [start, stop],
        /// sleeping 50 ms before each try. The counter runs 0, 50, ..., 300, so there are at most 7
        /// tries and about 350 ms of blocking on the calling thread. Returns the first found
        /// stream's Id, or an empty string if none appears or the manager is null.
        /// </summary>
        protected string GetBestStreamId(AudioDeviceKind kind, DateTime start, DateTime stop)
        {
            var internalMills = 50;
            var maxMills = 350;

            string streamId = string.Empty;
            for (int i = 0; i < maxMills; i += internalMills)
            {
                Thread.Sleep(internalMills);
                var bestStream = AnalyticsFactory.TrafficEventsManager?.GetBestStream(kind, start, stop);
                if (bestStream != null)
                {
                    streamId = bestStream.Id;
                    break;
                }
            }

            return streamId;
        }

        protected void NormalizeDurations(int callDurationSec, NoiseStats noiseStats, Dictionary<string, int> usedModels)
        {
            NormalizeDetectedNoiseDuration(callDurationSec, noiseStats);
            NormalizeRemovedNoiseDuration(callDurationSec, noiseStats);
            NormalizeModelsUsageDuration(callDurationSec, usedModels);

        }

        /// <summary>
        /// Compares the low, medium and high buckets (NoNoise is left out) against the call length,
        /// all in seconds. Example: a 60 s call with low 30, medium 25 and high 8 sums to 63, so
        /// diff is 3, the assert passes, and 3 s is taken from the largest bucket, low.
        /// </summary>
        private void NormalizeDetectedNoiseDuration(int callDurationSec, NoiseStats noiseStats)
        {
            var detectedNoiseSum = noiseStats.DetectedNoises.LowNoise + noiseStats.DetectedNoises.MediumNoise + noiseStats.DetectedNoises.HighNoise;
            var durationDiff = detectedNoiseSum - callDurationSec;
            if (durationDiff > 0)
            {
                string message = $"Detected noise duration greater than call duration: {durationDiff} sec";
                _logger.LogWarning(message);
                _assertHelper.Assert(durationDiff <= ACCEPTABLE_THRESHOLD_SEC, message);
                noiseStats.NormalizeDetectedNoiseDurations(durationDiff);
            }
        }

        /// <summary>
        /// Same check as for detected noise, applied to the removed-noise buckets, which grow only
        /// while NC is on.
        /// </summary>
        private void NormalizeRemovedNoiseDuration(int callDurationSec, NoiseStats noiseStats)
        {
            var removedNoiseSum = noiseStats.RemovedNoises.LowNoise + noiseStats.RemovedNoises.MediumNoise + noiseStats.RemovedNoises.HighNoise;
            var durationDiff = removedNoiseSum - callDurationSec;
            if (durationDiff > 0)
            {
                string message = $"Removed noise duration greater than call duration: {durationDiff} sec";
                _logger.LogWarning(message);
                _assertHelper.Assert(durationDiff <= ACCEPTABLE_THRESHOLD_SEC, message);
                noiseStats.NormalizeRemovedNoiseDurations(durationDiff);
            }
        }

        /// <summary>
        /// Model usage values are milliseconds, and the sum is floored to whole seconds before
        /// comparing. Example: {A: 40000, B: 25500} on a 62 s call gives 65 s and diff 3, so A, the
        /// longest-used model, drops to 37000. Only that single entry is cut.
        /// </summary>
        private void NormalizeModelsUsageDuration(int callDurationSec, Dictionary<string, int> usedModels)
        {
            var modelsSum = usedModels.Values.Sum() / 1000;
            var durationDiff = modelsSum - callDurationSec;
            if (durationDiff > 0)
            {
                string message = $"Used models duration greater than call duration: {durationDiff} sec";
                _logger.LogWarning(message);
                _assertHelper.Assert(durationDiff <= ACCEPTABLE_THRESHOLD_SEC, message);
                // On equal values the right-hand entry is kept, so among tied models the later one
                // in enumeration order is trimmed.
                var longestUsedModel = usedModels.Aggregate((l, r) => l.Value > r.Value ? l : r);
                var modelName = longestUsedModel.Key;

                usedModels[modelName] -= durationDiff * 1000;
            }
        }

        public abstract void SendActiveCallsInfo();
        public abstract void Clear();
        
        public abstract void SelectedDeviceChanged(IAudioDeviceModel audioDevice);
    }
}
