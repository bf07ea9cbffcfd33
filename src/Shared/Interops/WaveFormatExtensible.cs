using System;
using System.Runtime.InteropServices;

namespace Shared.Interops
{
    /// <summary>
    /// WAVEFORMATEXTENSIBLE with its WAVEFORMATEX header flattened into it, laid out as the native
    /// structure (2-byte packing, 40 bytes), so it can be read from PKEY_AudioEngine_DeviceFormat.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WaveFormatExtensible
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
        /// <summary>
        /// The Samples union: valid bits per sample (also read as samples per block).
        /// </summary>
        public ushort wValidBitsPerSample;
        public uint dwChannelMask;
        public Guid SubFormat;
    }
}
