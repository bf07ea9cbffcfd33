/*
 * Holds the props that unlimited mode was enabled with and exposes banner texts derived from them.
 * Enable clears Disabled and then assigns Props. The Props setter raises change notifications for
 * every derived property. The banner command builds a URL from a fixed resource group, the current
 * button resource and a JWT from the account manager, and opens it.
 */
using System.Windows.Input;
using DryIoc;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Shared.Helpers;
using Brirelor.UI.Views;

namespace Brirelor.UI.ViewModels
{
    public class UnlimitedModeViewModel : AppModeViewModel
    {
        public UnlimitedModeViewModel()
        {
            Mode = "unlimited";
        }

        /// <summary>
        /// Resolved from the container on each access rather than cached.
        /// </summary>
        private IAccountManager accountManager => ServiceContainer.Instance.Resolve<IAccountManager>();
        private UnlimitedMode_Props _props;
        public UnlimitedMode_Props Props
        {
            get => _props;
            set
            {
                // The same instance assigned again raises nothing; on change UiInfo and the texts
                // read from it are announced.
                if (_props != value)
                {
                    _props = value;
                    RaisePropertyChanged(nameof(UiInfo));
                    RaisePropertyChanged(nameof(MainBoldText));
                    RaisePropertyChanged(nameof(SecondaryText));
                    RaisePropertyChanged(nameof(ButtonName));
                    RaisePropertyChanged(nameof(ButtonResource));
                }
            }
        }

        public UnlimitedMode_Props.UIInfo UiInfo => _props?.ui_info;
        /// <summary>
        /// Each text falls back to an empty string when props or ui_info is null, so bindings never
        /// receive null.
        /// </summary>
        public string MainBoldText => UiInfo?.text1 ?? "";
        public string SecondaryText => UiInfo?.text2 ?? "";
        public string ButtonName => UiInfo?.button_name ?? "";
        public string ButtonResource => UiInfo?.button_res_name ?? "";

        public void Enable(UnlimitedMode_Props props)
        {
            Logger.LogInfo("Enabling unlimited mode.");
            Disabled = false;
            Props = props;
        }

        private const string _buttonResourceGroup = "pro_banner";
        private RelayCommand _proBannerButtonCommand;
        /// <summary>
        /// Created on first read and reused; ButtonResource is read when the command runs, so it
        /// reflects whatever Props holds at click time.
        /// </summary>
        public ICommand ProBannerButtonCommand => _proBannerButtonCommand
            ?? (_proBannerButtonCommand = new RelayCommand((param) =>
            {
                // A fresh JWT is generated on every click.
                Helpers.OpenUrl(UrlProvider.GetProPlanBannerUrl(_buttonResourceGroup, ButtonResource, accountManager.GenerateJwt()));
            }
            ));
    }
}
