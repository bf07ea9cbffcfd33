namespace Brirelor.TestBrirelor
{
    /// <summary>
    /// The device (by its display name) and the PCM format a device recorder records in.
    /// </summary>
    public class RecordingParams
    {
        public string Name { get; set; }

        /// <summary>
        /// Samples per second.
        /// </summary>
        public int Rate { get; set; }

        public int Bits { get; set; }

        public int Channels { get; set; }
    }
}
