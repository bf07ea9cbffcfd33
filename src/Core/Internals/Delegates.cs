/*
 * Callback signatures: one reports noise and overall levels with secondary speech status per
 * stream direction, the other carries session notifications whose message and data marshal as wide
 * strings.
 */
using System.Runtime.InteropServices;
using Shared.Interops;

namespace Brirelor.Core.Internals
{
    public delegate void DelegateDataChanged(EnStreamDirection dir, int noiseLevel, int overallLevel, SecondarySpeechStatus secondarySpeechStatus);

    public delegate void DelegateNotify(uint sesId, SPNotificationType notifyCode, HRESULT hr, [MarshalAs(UnmanagedType.LPWStr)] string Message, [MarshalAs(UnmanagedType.LPWStr)] string Data);
}
