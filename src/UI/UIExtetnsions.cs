/*
 * Brings a WPF window's native handle to the top of the Z order; the window must already have a
 * presentation source.
 */
using static Shared.Interops.SafeNativeMethods;
using System.Windows;
using System.Windows.Interop;

namespace Brirelor.UI
{
    public static class UIExtetnsions
    {
        public static void BringWindowToTop(this Window w)
        {
            var hwndSource = (HwndSource)PresentationSource.FromVisual(w);
            User32.BringWindowToTop(hwndSource.Handle);
        }
    }
}
