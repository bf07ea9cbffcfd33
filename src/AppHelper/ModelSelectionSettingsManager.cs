/*
 * Holds the model selection settings: a UI strategy and a headset VC state, both persisted to
 * ISettingsStorage, plus a disabled flag that is not persisted. Setters act only on real changes
 * and broadcast messages through DataModelFactory.MessageHub. ModelSelStrategy is computed on each
 * read from the two stored values. LoadFromSettingsStorage replaces the in-memory values and
 * broadcasts them without writing back.
 */
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Models;

namespace Brirelor.AppHelper
{
    public class ModelSelectionSettingsManager : IModelSelectionSettingsManager
    {
        private readonly ILogger _logger;
        private readonly ISettingsStorage _settingsStorage;
        private bool _isHeadsetVcDisabled;
        private UIModelSelStrategy _uiModelSelStrategy;
        private HeadsetVcState _headsetVcState;
        /// <summary>
        /// Starts disabled with both values on Auto. Storage is not read until
        /// LoadFromSettingsStorage is called.
        /// </summary>
        public ModelSelectionSettingsManager(ISettingsStorage settingsStorage)
        {
            _logger = LogWrapper.GetLogger(nameof(ModelSelectionSettingsManager));
            _isHeadsetVcDisabled = true;
            _uiModelSelStrategy = UIModelSelStrategy.Auto;
            _headsetVcState = HeadsetVcState.Auto;
            _settingsStorage = settingsStorage;

        }
        /// <summary>
        /// Disabling forces the state to Off and announces the new combined strategy. Re-enabling
        /// does not restore the earlier state. The availability message is sent on every change.
        /// </summary>
        public bool IsHeadsetVcDisabled 
        {
            get
            {
                return _isHeadsetVcDisabled;
            }
            set
            {
                if (_isHeadsetVcDisabled != value)
                {
                    _isHeadsetVcDisabled = value;
                    if (_isHeadsetVcDisabled && _headsetVcState != HeadsetVcState.Off)
                    {
                        // Assigns the field rather than the property, so storage keeps the old
                        // state and no HeadsetVcStateMessage is sent.
                        _headsetVcState = HeadsetVcState.Off;
                        DataModelFactory.MessageHub.Send(new ModelSelStrategyMessage(ModelSelStrategy));
                    }
                    DataModelFactory.MessageHub.Send(new HeadsetVcAvailabilityMessage(_isHeadsetVcDisabled));
                    _logger.LogInfo($"IsHeadsetVcDisabled changed to: {_isHeadsetVcDisabled}");
                }
            } 
        }

        public UIModelSelStrategy UIModelSelStrategy
        {
            get
            {
                return _uiModelSelStrategy;
            }
            set
            {
                if (_uiModelSelStrategy != value)
                {
                    _uiModelSelStrategy = value;
                    // Storage is written before listeners are told, so a listener reading storage
                    // sees the new value.
                    _settingsStorage.ModelSelStrategy = _uiModelSelStrategy;
                    DataModelFactory.MessageHub.Send(new ModelSelStrategyMessage(ModelSelStrategy));
                    _logger.LogDebug($"UIModelSelStrategy changed to: {_uiModelSelStrategy}");
                }
            }
        }
        public ModelSelStrategy ModelSelStrategy 
        {
            get
            {
                // Recomputed on every read; nothing is cached.
                return UIStrategyToModelSelStrategy();
            }
        }
        public HeadsetVcState HeadsetVcState 
        { 
            get
            {
                return _headsetVcState;
            }
            set
            {
                if (_headsetVcState != value)
                {
                    _headsetVcState = value;
                    _settingsStorage.HeadsetVcState = _headsetVcState;
                    _logger.LogInfo($"HeadsetVcState changed to: {_headsetVcState}");
                    DataModelFactory.MessageHub.Send(new HeadsetVcStateMessage(HeadsetVcState));
                    // The strategy message follows the state message because the state changes the
                    // combined value.
                    DataModelFactory.MessageHub.Send(new ModelSelStrategyMessage(ModelSelStrategy));
                }
            }
        }

        /// <summary>
        /// Assigns the fields directly, so nothing is written back to storage. All three messages
        /// are sent even if nothing changed, and IsHeadsetVcDisabled is left as it is.
        /// </summary>
        public void LoadFromSettingsStorage()
        {
            _uiModelSelStrategy = _settingsStorage.ModelSelStrategy;
            _headsetVcState = _settingsStorage.HeadsetVcState;
            _logger.LogInfo($"LoadFromSettingsStorage. UIModelSelStrategy: {_uiModelSelStrategy}," +
                $" HeadsetVcState: {_headsetVcState}");
            DataModelFactory.MessageHub.Send(new ModelSelStrategyMessage(ModelSelStrategy));
            DataModelFactory.MessageHub.Send(new UIModelSelStrategyMessage(_uiModelSelStrategy));
            DataModelFactory.MessageHub.Send(new HeadsetVcStateMessage(_headsetVcState));
        }

        /// <summary>
        /// Flags combine: the headset state Auto adds HeadsetVC to the chosen quality flag, e.g. Auto
        /// with LowPower gives HeadsetVC|LowPower. An unknown UI value falls back to BestNC.
        /// </summary>
        private ModelSelStrategy UIStrategyToModelSelStrategy() 
        {
            ModelSelStrategy modelStrategy = ModelSelStrategy.NotSetUp;
            // Any state other than Auto keeps NotSetUp, e.g. Off with BestVoiceQuality gives
            // NotSetUp|BestVoiceQuality.
            if (_headsetVcState == HeadsetVcState.Auto)
            {
                modelStrategy = ModelSelStrategy.HeadsetVC;
            }

            switch (_uiModelSelStrategy)
            {
                case UIModelSelStrategy.Auto:
                    return modelStrategy | ModelSelStrategy.BestNC;
                case UIModelSelStrategy.BestVoiceQuality:
                    return modelStrategy | ModelSelStrategy.BestVoiceQuality;
                case UIModelSelStrategy.LowPower:
                    return modelStrategy | ModelSelStrategy.LowPower;
                default:
                    _logger.LogError($"Given ui model strategy is undefined: {_uiModelSelStrategy}, HeadsetVcState: {_headsetVcState}");
                    return modelStrategy | ModelSelStrategy.BestNC;
            }

        }
    }
}
