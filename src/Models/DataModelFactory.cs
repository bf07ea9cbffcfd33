using Brirelor.Common;
using Brirelor.Common.Abstractions;

namespace Brirelor.Models
{
    /// <summary>
    /// Entry point to the application's shared data model objects.
    /// </summary>
    public static partial class DataModelFactory
    {
        private static IMessageHub _messageHub;

        /// <summary>
        /// The process-wide message hub. A test may give a hub of its own.
        /// </summary>
        public static IMessageHub MessageHub
        {
            get => _messageHub ?? MessageHub_DS.MessageHub;
            internal set => _messageHub = value;
        }
    }
}
