using System;

namespace Brirelor.Common.Exceptions
{
    /// <summary>
    /// An error that is only reported for information; the application goes on.
    /// </summary>
    public class InfoException : Exception
    {
        public InfoException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
