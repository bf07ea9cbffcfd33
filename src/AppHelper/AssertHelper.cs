/*
 * When an assert condition is false, logs the message together with a stack trace. Unless the
 * app's internal mode is None, it also shows the message and trace in a non-modal AssertWindow on
 * the UI dispatcher captured at construction.
 */
using Brirelor.Common.Abstractions;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using Shared.Helpers;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// write warnings to log and display error dialog
    /// </summary>
    public class AssertHelper : IAssertHelper
    {
        public AssertHelper()
        {
            _logger = LogWrapper.GetLogger("AssertHelper");
            // Application.Current must exist when this object is built; its dispatcher is kept for
            // every later assert.
            _dispatcher = Application.Current.Dispatcher;  // uses App instance we call this from.
            _appInternalMode = BrirelorEnvironment.InternalMode;
        }

        public void Assert(bool condition, string message)
        {
            if (condition)
                return;

            // Passing true asks for file and line details wherever debug symbols allow.
            string stackTrace = new System.Diagnostics.StackTrace(true).ToString();
            _logger.LogError(message + "\n" + stackTrace);

            if (_appInternalMode == BrirelorEnvironment.AppInternalMode.None)
                return;

            AssertViewModel viewModel = new AssertViewModel(message, stackTrace);
            // InvokeAsync queues the window on the UI thread without blocking the caller, so
            // asserts from worker threads return at once.
            _dispatcher.InvokeAsync(() =>
            { 
                AssertWindow assertWindow = new AssertWindow(viewModel);
                assertWindow.Show();
            });
        }

        private ILogger _logger;
        private Dispatcher _dispatcher;
        private BrirelorEnvironment.AppInternalMode _appInternalMode;
    }
}
