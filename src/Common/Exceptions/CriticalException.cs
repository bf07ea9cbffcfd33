using System;

namespace Brirelor.Common.Exceptions
{
    /// <summary>
    /// An error after which the application cannot go on working.
    /// </summary>
    public class CriticalException : Exception
    {
        public CriticalException(string message) : base(message)
        {
        }

        public CriticalException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
