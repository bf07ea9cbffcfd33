using System.Runtime.InteropServices;

namespace Shared.Interops
{
    /// <summary>
    /// One frame-duration filter of the model configuration, handed to the engine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SP_FilterConfigStruct
    {
        public float AlertValue;
        public int BufferSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
        public int EventMinInterval;
    }
}
