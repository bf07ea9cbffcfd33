using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using System.Windows;

namespace Brirelor.App
{
    /// <summary>
    /// The start of the program: builds the services, starts them and ends them on exit.
    /// </summary>
    public partial class BrirelorApp : Application
    {
        private ILogger _logger;

        public static DiagnoseMode DiagnoseMode { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _logger = LogWrapper.GetLogger(nameof(BrirelorApp));
            _logger.LogInfo("Brirelor started");

            ServiceContainer.Instance = ServiceContainer.CreateContainer();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.LogInfo("Brirelor exits");
            ServiceContainer.Instance.Dispose();
            DataModelFactory.MessageHub.Dispose();
            base.OnExit(e);
        }
    }
}
