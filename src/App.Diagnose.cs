using Brirelor.Models;
using Brirelor.TestBrirelor.Views;
using System;

namespace Brirelor.App
{
    /// <summary>
    /// Test NC: the window that the notification and onboarding views ask for
    /// (<see cref="OpenTestNCRequestedMessage"/>).
    /// </summary>
    public partial class BrirelorApp
    {
        private TestBrirelorWindow _testBrirelorWindow;

        /// <summary>
        /// The hub runs handlers on the sender's thread: the window is opened on the UI thread.
        /// </summary>
        private void ReceiveTestNCRequests()
        {
            DataModelFactory.MessageHub.Register<BrirelorApp, OpenTestNCRequestedMessage>(this,
                (app, message) => app.Dispatcher.BeginInvoke(new Action(app.OpenTestNCWindow)));
        }

        /// <summary>
        /// One window at a time: a second request brings the open one to the front.
        /// </summary>
        private void OpenTestNCWindow()
        {
            if (_testBrirelorWindow != null)
            {
                _testBrirelorWindow.Activate();
                return;
            }

            _testBrirelorWindow = new TestBrirelorWindow();
            _testBrirelorWindow.Closed += (sender, e) => _testBrirelorWindow = null;
            _testBrirelorWindow.Show();
        }
    }
}
