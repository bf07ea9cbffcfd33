/*
 * Signals a missing models folder, missing config file or unparsable config, optionally wrapping
 * the original exception.
 */
using System;

namespace Brirelor.Core.Internals
{
    public class BrirelorInstallCorruptedException : Exception
    {
        public BrirelorInstallCorruptedException(string message, Exception innerException = null) : base(message, innerException)
        {
        }

    }
}
