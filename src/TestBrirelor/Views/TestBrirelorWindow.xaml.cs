namespace Brirelor.TestBrirelor.Views
{
    using Brirelor.AppHelper;
    using Brirelor.Common.Abstractions;
    using Brirelor.TestBrirelor.ViewModels;
    using System;
    using System.Windows;

    /// <summary>
    /// Defines the <see cref="TestBrirelorWindow" />
    /// </summary>
    public partial class TestBrirelorWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestBrirelorWindow"/> class.
        /// </summary>
        public TestBrirelorWindow()
        {
            this.InitializeComponent();
            this.Closed += this.TestBrirelorWindow_Closed;
            // SessionSwitch is a static event, so it keeps this window alive until the handler is
            // removed in Closed.
            Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(this.SystemEvents_SessionSwitch);
        }

        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Only a console disconnect closes the window; lock, logoff and other switch reasons
            // are ignored.
            if (e.Reason.Equals(Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect))
            {
                this.Close();
            }
        }

        private void TestBrirelorWindow_Closed(object sender, EventArgs e)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // constructor's subscription.
            Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(this.SystemEvents_SessionSwitch);
            // Cleanup runs only when the DataContext is a TestBrirelorViewModel; any other or null
            // context is skipped.
            if (this.DataContext is TestBrirelorViewModel)
            {
                ((TestBrirelorViewModel)this.DataContext).Cleanup();
            }
        }
    }
}
