using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Shared.Interops;
using Stateless;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Brirelor.Core.Internals
{
    public enum SDKModelTrigger
    {
        NCOn,
        NCOff,
        StreamOn,
        StreamOff,
        IncidentHard,
        IncidentSoft,
        RecoveryTimeout
    }

    /// <summary>
    /// One change of the outbound model state: from, to, and the trigger that caused it.
    /// </summary>
    public class StateChangeEventArgs : EventArgs
    {
        public StateChangeEventArgs(SDKModelState from, SDKModelState to, SDKModelTrigger trigger)
        {
            From = from;
            To = to;
            Event = trigger;
        }

        public SDKModelState From { get; }
        public SDKModelState To { get; }
        public SDKModelTrigger Event { get; }
    }

    /// <summary>
    /// Chooses the outbound model. Its states are the eligible outbound models, named after them,
    /// on a ladder from the model the strategy prefers down to every lighter one (lower
    /// performance). IncidentHard (the engine is overloaded) steps one model down and arms the
    /// recovery timer; at the bottom it raises Degrade instead. When the timer runs out,
    /// RecoveryTimeout steps one model up, and the timer is armed again until the top is reached;
    /// a machine that starts below the top arms it at once.
    /// The NC, stream and soft-incident triggers keep the state.
    /// </summary>
    public class SDKStateMachine : IDisposable
    {
        /// <summary>
        /// The band of the source, which names the best-NC list of the model configuration.
        /// </summary>
        public enum SourceBand
        {
            FullBand,
            WideBand,
            NarrowBand
        }

        /// <summary>
        /// The band of a sample rate: below 16 kHz narrow, below 44.1 kHz wide, else full band
        /// (BESTVOICE).
        /// </summary>
        public enum BandValue
        {
            NARROWBAND,
            WIDEBAND,
            BESTVOICE
        }

        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(SDKStateMachine));
        private readonly List<SDKModelState> _ladder;
        private readonly object _sync = new object();
        private Timer _recoveryTimer;
        private bool _disposed;

        /// <summary>
        /// Raised when a hard incident finds no lighter model.
        /// </summary>
        public event EventHandler Degrade;

        /// <summary>
        /// Raised on every change of state.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> StateChange;

        public StateMachine<SDKModelState, SDKModelTrigger> Machine { get; }

        /// <summary>
        /// The recovery time: RecoverySeconds of the configuration, at most MaxRecoverySeconds.
        /// </summary>
        public int RecoveryMiliSeconds { get; }

        private SDKStateMachine(List<SDKModel> ladder, int startIndex, int recoveryMiliSeconds)
        {
            _ladder = ladder.Select(m => new SDKModelState(m.modelName, m.performance)).ToList();
            RecoveryMiliSeconds = recoveryMiliSeconds;
            Machine = new StateMachine<SDKModelState, SDKModelTrigger>(_ladder[startIndex]);

            for (int i = 0; i < _ladder.Count; i++)
            {
                var state = Machine.Configure(_ladder[i])
                    .Ignore(SDKModelTrigger.NCOn)
                    .Ignore(SDKModelTrigger.NCOff)
                    .Ignore(SDKModelTrigger.StreamOn)
                    .Ignore(SDKModelTrigger.StreamOff)
                    .Ignore(SDKModelTrigger.IncidentSoft);

                if (i + 1 < _ladder.Count)
                    state.Permit(SDKModelTrigger.IncidentHard, _ladder[i + 1]);
                else
                    state.InternalTransition(SDKModelTrigger.IncidentHard, t => OnNoLighterModel());

                if (i > 0)
                    state.Permit(SDKModelTrigger.RecoveryTimeout, _ladder[i - 1]);
                else
                    state.Ignore(SDKModelTrigger.RecoveryTimeout);
            }

            Machine.OnTransitioned(OnTransitioned);
            if (startIndex > 0)
                ArmRecovery();
        }

        /// <summary>
        /// The machine for a stream of samplesPerSec under the configuration's strategy. With start
        /// true (a running stream) it begins at the heaviest model not above
        /// config.LastPerformance; else at the model the strategy prefers.
        /// </summary>
        public static SDKStateMachine CreateSDKStateMachine(SDKModelReader reader, ModelSelectionConfig config, uint samplesPerSec, bool start)
        {
            var ladder = Ladder(reader, config, samplesPerSec);
            int startIndex = 0;
            if (start && config.LastPerformance is uint lastPerformance)
            {
                startIndex = ladder.FindIndex(m => m.performance <= lastPerformance);
                if (startIndex < 0)
                    startIndex = ladder.Count - 1;
            }

            int recoverySeconds = config.MaxRecoverySeconds > 0 ? Math.Min(config.RecoverySeconds, config.MaxRecoverySeconds) : config.RecoverySeconds;
            return new SDKStateMachine(ladder, startIndex, Math.Max(0, recoverySeconds) * 1000);
        }

        public static BandValue Rate2Band(uint samplesPerSec)
        {
            if (samplesPerSec < 16000)
                return BandValue.NARROWBAND;
            if (samplesPerSec < 44100)
                return BandValue.WIDEBAND;
            return BandValue.BESTVOICE;
        }

        private static SourceBand Band2Source(BandValue band)
        {
            switch (band)
            {
                case BandValue.BESTVOICE: return SourceBand.FullBand;
                case BandValue.WIDEBAND: return SourceBand.WideBand;
                default: return SourceBand.NarrowBand;
            }
        }

        /// <summary>
        /// Eligible: the good outbound models of category 0 (and of the headset category when the
        /// strategy has HeadsetVC) that fit the call-centre choice (as for inbound models:
        /// iscallcenter &gt;= 0 with it on, &lt;= 0 with it off; ignored when none fits). The top
        /// is the first eligible model of, in this order: the headset models (HeadsetVC), the full
        /// band models (BestVoiceQuality on a full band source), the eco models (LowPower), the
        /// best-NC list of the source's band, the default model, any model. Below it come the
        /// lighter eligible models, heaviest first.
        /// </summary>
        private static List<SDKModel> Ladder(SDKModelReader reader, ModelSelectionConfig config, uint samplesPerSec)
        {
            var strategy = config.Strategy;
            var headsetVc = strategy.HasFlag(Common.ModelSelStrategy.HeadsetVC);
            var all = reader.GetModelsList(EnStreamDirection.Outbound);
            var eligible = all.Where(m => m.category == 0 || (headsetVc && m.category == SDKModelReader.HEADSET_VS_CATEGORY)).ToList();
            var callCentre = eligible.Where(m => config.IsCallCenterOut ? m.iscallcenter >= 0 : m.iscallcenter <= 0).ToList();
            if (callCentre.Count > 0)
                eligible = callCentre;
            if (eligible.Count == 0)
                eligible = all;

            var band = Rate2Band(samplesPerSec);
            var candidates = new List<IEnumerable<SDKModel>>();
            if (headsetVc)
                candidates.Add(eligible.Where(m => m.category == SDKModelReader.HEADSET_VS_CATEGORY));
            if (strategy.HasFlag(Common.ModelSelStrategy.BestVoiceQuality) && band == BandValue.BESTVOICE)
                candidates.Add(eligible.Where(m => m.isfullband));
            if (strategy.HasFlag(Common.ModelSelStrategy.LowPower))
                candidates.Add(eligible.Where(m => m.iseco));
            candidates.Add(reader.GetModelsForBestNC(Band2Source(band)).Where(m => eligible.Contains(m)));
            candidates.Add(eligible.Where(m => m.isDefault));
            candidates.Add(eligible);

            var top = candidates.Select(c => c.FirstOrDefault()).First(m => m != null);
            var ladder = new List<SDKModel> { top };
            ladder.AddRange(eligible.Where(m => m != top && m.performance < top.performance).OrderByDescending(m => m.performance));
            return ladder;
        }

        private void OnTransitioned(StateMachine<SDKModelState, SDKModelTrigger>.Transition t)
        {
            if (t.Source.Equals(t.Destination))
                return;

            if (t.Trigger == SDKModelTrigger.IncidentHard || (t.Trigger == SDKModelTrigger.RecoveryTimeout && !t.Destination.Equals(_ladder[0])))
            {
                ArmRecovery();
            }
            StateChange?.Invoke(this, new StateChangeEventArgs(t.Source, t.Destination, t.Trigger));
        }

        private void OnNoLighterModel()
        {
            _logger.LogInfo($"Hard incident on the lightest model {Machine.State}.");
            ArmRecovery();
            Degrade?.Invoke(this, EventArgs.Empty);
        }

        private void ArmRecovery()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _recoveryTimer ??= new Timer(OnRecoveryTimeout);
                _recoveryTimer.Change(RecoveryMiliSeconds, Timeout.Infinite);
            }
        }

        private void OnRecoveryTimeout(object state)
        {
            try
            {
                lock (_sync)
                {
                    if (_disposed)
                        return;
                }
                Machine.Fire(SDKModelTrigger.RecoveryTimeout);
            }
            catch (Exception ex)
            {
                ex.SendWarning("Recovery of the outbound model failed", _logger);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _recoveryTimer?.Dispose();
                _recoveryTimer = null;
            }
        }
    }
}
