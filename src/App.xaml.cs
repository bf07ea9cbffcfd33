using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using System;
using System.Linq;
using System.Threading.Tasks;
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

            // A start with a link of the program's scheme (the browser after sign-in) hands the link
            // to the running instance, if there is one, and ends.
            var link = e.Args.FirstOrDefault(arg => arg.StartsWith(BrirelorSchemeConstants.Scheme + ":", StringComparison.OrdinalIgnoreCase));
            var forwarded = false;
            ForwardLink(link, ref forwarded);
            if (forwarded)
            {
                _logger.LogInfo("Link handed to the running Brirelor");
                Shutdown();
                return;
            }

            _logger.LogInfo("Brirelor started");

            ServiceContainer.Instance = ServiceContainer.CreateContainer();
            JoinProxyCredentialsPrompt();
            ReceiveLinks();

            var accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            if (link != null)
            {
                accountManager.HandleLinkAsync(link);
            }
            else if (!accountManager.HasSecret)
            {
                new Task(accountManager.CreateInstallation).Start();
            }
            else
            {
                accountManager.FetchUserProfileInfoAsync();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.LogInfo("Brirelor exits");
            ServiceContainer.Instance.Dispose();
            DataModelFactory.MessageHub.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Sets forwarded when the link went to a running instance (App.Link.cs).
        /// </summary>
        partial void ForwardLink(string link, ref bool forwarded);

        /// <summary>
        /// Starts receiving the links that later starts forward (App.Link.cs).
        /// </summary>
        partial void ReceiveLinks();

        /// <summary>
        /// Gives the web client the proxy credentials dialog, on the UI thread (App.ProxyPrompt.cs).
        /// </summary>
        partial void JoinProxyCredentialsPrompt();
    }
}
