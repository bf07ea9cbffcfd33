/*
 * Reads the capability structure of an audio output or input device, selected by its device index,
 * through NAudio's waveOut and waveIn interop calls, and returns it to the caller.
 */
using System;
using NAudio;
using NAudio.Wave;

namespace Brirelor.AppHelper
{
    public class NaudioHelper
    {
        public static NAudio.Wave.WaveOutCapabilities GetOutCapabilities(int devNumber)
        {
            WaveOutCapabilities capabilities = new WaveOutCapabilities();
            // The native call is told the marshalled size of the structure it is to fill.
            int structSize = System.Runtime.InteropServices.Marshal.SizeOf(capabilities);
            // MmException.Try throws when the call reports an error, naming this function in the
            // exception.
            MmException.Try(WaveInterop.waveOutGetDevCaps((IntPtr)devNumber, out capabilities, structSize), "waveOutGetDevCaps");
            return capabilities;
        }

        public static NAudio.Wave.WaveInCapabilities GetInCapabilities(int waveInDeviceNumber)
        {
            WaveInCapabilities capabilities = new WaveInCapabilities();
            int structSize = System.Runtime.InteropServices.Marshal.SizeOf(capabilities);
            MmException.Try(WaveInterop.waveInGetDevCaps((IntPtr)waveInDeviceNumber, out capabilities, structSize), "waveInGetDevCaps");
            return capabilities;
        }
    }
}
