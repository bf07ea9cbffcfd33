/*
 * Combo box item pairing a model-selection strategy with localized display text. The strategy
 * constructor looks up the name and description keys in the translation source for three
 * strategies. Strategy has a private setter, so only that constructor sets it. Later language
 * changes do not refresh this text, because it is read once at construction.
 */
using Brirelor.Common;
using Brirelor.UI.ViewModels;
using System;

namespace Brirelor.UI.Models
{
    /// <summary>
    /// This class is kind of ComboBox Item. It keeps NoiseRemoval mode: Auto, BestVoice or Batter with some desccription
    /// </summary>
    public class NoiseRemovalMode
    {
        /// <summary>
        /// Leaves DisplayName and Description null and Strategy at the enum's default value.
        /// </summary>
        public NoiseRemovalMode()
        {

        }
        public NoiseRemovalMode(UIModelSelStrategy strategy)
        {
            this.Strategy = strategy;

            switch (strategy)
            {
                case UIModelSelStrategy.Auto:
                    DisplayName = TranslationSourceViewModel.Instance["NoiseRemovalModeAuto"];
                    Description = TranslationSourceViewModel.Instance["NoiseRemovalModeAutoDesc"];
                    break;
                case UIModelSelStrategy.BestVoiceQuality:
                    DisplayName = TranslationSourceViewModel.Instance["NoiseRemovalModeBestVoice"];
                    Description = TranslationSourceViewModel.Instance["NoiseRemovalModeBestVoiceDesc"];
                    break;
                case UIModelSelStrategy.LowPower:
                    DisplayName = TranslationSourceViewModel.Instance["NoiseRemovalModeBestBattery"];
                    Description = TranslationSourceViewModel.Instance["NoiseRemovalModeBestBatteryDesc"];
                    break;
                // Any other strategy keeps Strategy but leaves DisplayName and Description null.
                default:
                    break;
            }
        }
        public String DisplayName { get; set; }
        public UIModelSelStrategy Strategy { get; private set; }
        public String Description { get; set; }


    }
}
