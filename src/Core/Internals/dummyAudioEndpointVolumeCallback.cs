/*
 * Implements the endpoint volume callback interface with an OnNotify that ignores every
 * notification.
 */
using Shared.Interops.IMMDeviceAPI;
using System;

namespace Brirelor.Core.Internals
{
    class dummyAudioEndpointVolumeCallback : IAudioEndpointVolumeCallback
    {
        public void OnNotify(IntPtr pNotify)
        {

        }
    }
}
