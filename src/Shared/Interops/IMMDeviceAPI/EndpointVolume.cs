using System;
using System.Runtime.InteropServices;

namespace Shared.Interops.IMMDeviceAPI
{
    /// <summary>
    /// Endpoint volume notifications (endpointvolume.h). pNotify points to an
    /// AUDIO_VOLUME_NOTIFICATION_DATA.
    /// </summary>
    [ComImport]
    [Guid("657804FA-D6AD-4496-8A60-352752AF4F89")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAudioEndpointVolumeCallback
    {
        void OnNotify(IntPtr pNotify);
    }
}
