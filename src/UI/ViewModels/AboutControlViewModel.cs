using Brirelor.Services;
using Brirelor.UI.Views;
using Shared.Helpers;
using System;
using System.Reflection;
using System.Windows.Input;

namespace Brirelor.UI.ViewModels
{
    internal class AboutControlViewModel : BindableBase
    {
        private string _Description;
        private string _Title;
        private string _Version;
        private string _Copyright;
        private string _Publisher;

        public AboutControlViewModel()
        {
            // GetEntryAssembly returns the process's entry executable, so the values describe the
            // running application rather than the assembly that defines this class.
            Assembly assembly = Assembly.GetEntryAssembly();
            // Each attribute must be present on the entry assembly: GetCustomAttribute returns
            // null when one is absent, and the matching read below then throws
            // NullReferenceException.
            AssemblyCopyrightAttribute assemblyCopyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
            AssemblyDescriptionAttribute assemblyDescription = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            AssemblyCompanyAttribute assemblyCompany = assembly.GetCustomAttribute<AssemblyCompanyAttribute>();

            // Values go through the properties rather than the fields, so each setter compares the
            // value and raises its change notification.
            Title = assembly.GetName().Name;
            Version = EnvHelper.BrirelorInformationalVersion;
            Copyright = assemblyCopyright.Copyright;
            Description = assemblyDescription.Description;
            Publisher = assemblyCompany.Company;
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // String inequality compares by value, so assigning equal text raises no
                // notification; every setter in this class follows the same pattern.
                if (_Description != value)
                {
                    _Description = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        public string Publisher
        {
            get
            {
                return _Publisher;
            }
            set
            {
                if (_Publisher != value)
                {
                    _Publisher = value;
                    this.RaisePropertyChanged("Publisher");
                }
            }
        }
        public string Copyright
        {
            get
            {
                return _Copyright;
            }
            set
            {
                if (_Copyright != value)
                {
                    _Copyright = value;
                    RaisePropertyChanged("Copyright");
                }
            }
        }

        private RelayCommand _privacyPolicyCommand;
        /// <summary>
        /// The command is created on first read and cached in the field, so bindings always receive
        /// the same instance; the command parameter is ignored.
        /// </summary>
        public ICommand PrivacyPolicyCommand => _privacyPolicyCommand ?? (_privacyPolicyCommand = new RelayCommand((param) =>
        {
            Helpers.OpenUrl(UrlProvider.GetPrivacyPolicyUrl);
        }));

        private RelayCommand _termsOfUseCommand;
        public ICommand TermsOfUseCommand => _termsOfUseCommand ?? (_termsOfUseCommand = new RelayCommand((param) =>
        {
            Helpers.OpenUrl(UrlProvider.GetTermsOfUseUrl);
        }));

    }
}
