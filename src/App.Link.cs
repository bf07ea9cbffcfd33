using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;

using static Shared.Interops.SafeNativeMethods.User32;

namespace Brirelor.App
{
    /// <summary>
    /// Links of the program's scheme: a second start forwards its link to the running instance
    /// (WM_COPYDATA to the window titled "Brirelor"), which hands it to the account manager.
    /// </summary>
    public partial class BrirelorApp
    {
        private HwndSource _linkReceiver;
        private Mutex _instanceMutex;

        /// <summary>
        /// True when the link went to a running instance.
        /// </summary>
        private static bool ForwardLink(string link)
        {
            using var current = Process.GetCurrentProcess();
            if (link == null || Process.GetProcessesByName(current.ProcessName).Length < 2)
            {
                return false;
            }

            BrirelorInterProcessMessaging.SendUriMessage(link);
            return true;
        }

        /// <summary>
        /// True when no other instance runs: this one then holds the instance mutex until OnExit.
        /// </summary>
        private bool TakeInstance()
        {
            var instance = new Mutex(false, @"Local\Brirelor.Instance");
            if (!instance.WaitOne(0))
            {
                instance.Dispose();
                return false;
            }

            _instanceMutex = instance;
            return true;
        }

        /// <summary>
        /// A hidden top-level window titled "Brirelor" receives the links; a main window with that
        /// title adds <see cref="UriMessageHook"/> as well.
        /// </summary>
        private void ReceiveLinks()
        {
            _linkReceiver = new HwndSource(new HwndSourceParameters("Brirelor") { Width = 0, Height = 0, WindowStyle = 0 });
            _linkReceiver.AddHook(UriMessageHook);
        }

        public static IntPtr UriMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                var cds = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                if (cds.dwData == (IntPtr)(int)BrirelorInterProcessMessage.UriCommand)
                {
                    ServiceContainer.Instance.Resolve<IAccountManager>().HandleLinkAsync(Marshal.PtrToStringUni(cds.lpData));
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }
    }
}
