using System;
using System.Runtime.InteropServices;

using static Shared.Interops.SafeNativeMethods.User32;
using static Shared.Interops.SafeNativeMethods.Kernel32;

namespace Brirelor.AppHelper
{
	public static class BrirelorInterProcessMessaging
	{
		/// <summary>
		/// Sends the link to the window titled "Brirelor" through WM_COPYDATA; every failure is
		/// swallowed, so a caller cannot tell if the window was found.
		/// </summary>
		public static void SendUriMessage(string uri)
		{
			var cds = new COPYDATASTRUCT();
			var cdsPtr = IntPtr.Zero;
			var uriMemory = IntPtr.Zero;

			try
			{
				uriMemory = Marshal.StringToHGlobalUni(uri);

				cds.dwData = new IntPtr(0);
				// Byte count of the UTF-16 string with its null terminator, for example "ab" gives
				// (2 + 1) * 2 = 6.
				cds.cbData = (uri.Length + 1) * 2;
				cds.lpData = uriMemory;

				cdsPtr    = Marshal.AllocCoTaskMem(Marshal.SizeOf(cds));

				Marshal.StructureToPtr(cds, cdsPtr, false);
				var hwnd = FindWindow(null, "Brirelor");

				// SendMessage blocks until the receiving window handles the message, so the
				// buffers must stay alive until it returns, which the finally block ensures.
				SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, cdsPtr);
			}
			catch (Exception)
			{
				// ignored
			}
			finally
			{
				// Each buffer is freed with the allocator that created it: CoTaskMem for the
				// struct, HGlobal for the string.
				if (cdsPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(cdsPtr);
				}

				if (uriMemory != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(uriMemory);
				}
			}
		}
	}
}
