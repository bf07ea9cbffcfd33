/*
 * Holds one audio call: its session, app info and start time, noise statistics fed by
 * energy-accumulator events, and per-model active time. Subclasses choose the accumulator, assign
 * NoiseStats and subscribe OnEnergyInfoChanged, and Release unsubscribes. Model time is summed in
 * milliseconds into UsedModels through paired StartModel and StopCurrentModel calls.
 */
using System;
using System.Collections.Generic;
using Brirelor.AppHelper;
using Brirelor.CallSummary;
using Brirelor.Common.Abstractions;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using Shared.Analytics.Models;

namespace Brirelor.Models.CallInfo
{
    public abstract class CallInfo : BindableBase
    {
        protected const string s_nullID = "NullStreamID";
        private const int MODEL_INITIAL_DURATION = 0;
        private readonly Common.Abstractions.ILogger _logger;
        protected readonly IEnergyAccumulator _energyAccumulator;
        /// <summary>
        /// Tick count in milliseconds taken when the current model started.
        /// </summary>
        private int _startTick;

        /// <summary>
        /// Subscribing is left to subclasses, which first assign NoiseStats because the handler
        /// uses it.
        /// </summary>
        public CallInfo(IAudioDeviceSession session, bool isFirstCall, IEnergyAccumulator energyAccumulator)
        {
            _energyAccumulator = energyAccumulator;
            _logger = LogWrapper.GetLogger(this.GetType().Name);
            Session = session;
            AppInfo = session.AppInfo;
            StartedAt = DateTime.Now;
            IsFirstCall = isFirstCall;
            UsedDeviceInfos = new HashSet<DeviceInfo>();
            UsedModels = new Dictionary<string, int>();
            CurrentModelName = null;
        }

        /// <summary>
        /// The base part only forwards noise energy and secondary speech data to NoiseStats.
        /// </summary>
        protected virtual void OnEnergyInfoChanged(
            object sender,
            int accumulatedNoiseEnergy,
            int accumulatedOverallEnergy,
            SecondarySpeechData secondarySpeechData)
        {
            NoiseStats.OnEnergyInfoChanged(accumulatedNoiseEnergy, secondarySpeechData);
        }

        public void StartModel(string modelName)
        {
            // Set even when null, which leaves StopCurrentModel nothing to stop.
            CurrentModelName = modelName;
            if (modelName == null)
            {
                _logger.LogWarning("StartModel(). CurrentModelName changed to null. Nothing to start.");
                return;
            }

            // The tick is reset for new and reused models alike, so a reused model's next interval
            // is added to its earlier total. Stop the current model first, because this line
            // overwrites the tick.
            _startTick = Environment.TickCount;
            if (UsedModels.ContainsKey(modelName))
            {
                _logger.LogInfo($"StartModel(). Selected model is already in the previously used models list. ModelName: {modelName}.");
                return;
            }

            _logger.LogInfo($"StartModel(). New model is selected. ModelName: {modelName}.");
            UsedModels.Add(modelName, MODEL_INITIAL_DURATION);
        }

        public void StopCurrentModel()
        {
            if (CurrentModelName == null)
            {
                _logger.LogWarning($"StopCurrentModel(). CurrentModelName is null. Nothing to stop.");
                return;
            }

            if (UsedModels.ContainsKey(CurrentModelName))
            {
                // Example: a model started at tick 1000 and stopped at 4000 adds 3000 ms to its
                // total.
                UsedModels[CurrentModelName] += Environment.TickCount - _startTick;
                _logger.LogInfo(
                    $"StopCurrentModel(). Currently used model is successfully stopped. CurrentModelName: {CurrentModelName}, Duration: {UsedModels[CurrentModelName]}.");
                CurrentModelName = null;
            }
        }

        public void Release()
        {
            // Undoes the subscription made in each subclass constructor.
            _energyAccumulator.BigCumulativeEnergyInfoChanged -= OnEnergyInfoChanged;
        }

        public IAudioDeviceSession Session { get; }
        public IAppInfo AppInfo { get; }
        public DateTime StartedAt { get; }
        public bool IsFirstCall { get; }
        public CallSummary.NoiseStats NoiseStats { get; protected set; }
        public HashSet<DeviceInfo> UsedDeviceInfos { get; set; }
        public string CurrentModelName { get; private set; }
        public Dictionary<string, int> UsedModels { get; set; }
    }
}
