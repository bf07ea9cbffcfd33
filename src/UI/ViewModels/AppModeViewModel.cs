using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// Base of the plan mode view models shown by AppModeControl: the mode's name ("unlimited",
    /// "minutes" or "trial") and whether it is shown. A mode starts disabled until it is enabled.
    /// </summary>
    public abstract class AppModeViewModel : BindableBase
    {
        private string _mode;
        private bool _disabled = true;

        protected ILogger Logger { get; }

        protected AppModeViewModel()
        {
            Logger = LogWrapper.GetLogger(GetType().Name);
        }

        public string Mode
        {
            get => _mode;
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    RaisePropertyChanged(nameof(Mode));
                }
            }
        }

        public bool Disabled
        {
            get => _disabled;
            set
            {
                if (_disabled != value)
                {
                    _disabled = value;
                    RaisePropertyChanged(nameof(Disabled));
                }
            }
        }
    }
}
