/*
 * Declares model-selection settings: a read-only effective strategy, the UI choice, the headset VC
 * state and a disable flag, loaded from settings storage.
 */
using Brirelor.Common;

namespace Brirelor.AppHelper
{
    public interface IModelSelectionSettingsManager
    {
        ModelSelStrategy ModelSelStrategy { get; }
        UIModelSelStrategy UIModelSelStrategy { get; set; }
        HeadsetVcState HeadsetVcState { get; set; }
        bool IsHeadsetVcDisabled { get; set; }
        void LoadFromSettingsStorage();
    }
}
