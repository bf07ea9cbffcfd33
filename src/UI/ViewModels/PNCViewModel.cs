using Brirelor.Common;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The background voice removal indicator: its intro popup opens when the indicator shows while
    /// the feature is not set up, and closes when the indicator hides.
    /// </summary>
    public class PNCViewModel : BindableBase
    {
        private readonly ISettingsStorage _settingsStorage = ServiceContainer.Instance.Resolve<ISettingsStorage>();

        private bool _introPopupOpen;

        public bool IntroPopupOpen
        {
            get => _introPopupOpen;
            set
            {
                if (_introPopupOpen != value)
                {
                    _introPopupOpen = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void OnVisibilityChange(bool isVisible)
        {
            IntroPopupOpen = isVisible && _settingsStorage.PNCFeatureState == PNCFeatureState.NotSetup;
        }
    }
}
