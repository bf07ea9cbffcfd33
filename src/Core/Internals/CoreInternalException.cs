using System;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// Represent Core internal exceptions
    /// </summary>
    public class CoreInternalException : Exception
    {
        /// <summary>
        /// The device name
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreInternalException"/>
        /// </summary>
        public CoreInternalException(string msg, string deviceName) : base(msg)
        {
            // Kept so a handler can report which audio device the failure concerns; stored exactly
            // as passed.
            DeviceName = deviceName;
        }
    }
}
