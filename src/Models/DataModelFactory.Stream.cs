using Brirelor.Core.Internals;

namespace Brirelor.Models
{
    public static partial class DataModelFactory
    {
        /// <summary>
        /// The program's stream processor (recordings of the engine's streams).
        /// </summary>
        public static IStreamProcessor SPInstance => StreamProcessor.Instance;
    }
}
