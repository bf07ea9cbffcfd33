/*
 * Three extension methods share one capture path: each logs at its own level when a logger is
 * given, then calls Capture with a Sentry level and an internal flag.
 */
using Brirelor.Common.Abstractions;
using Sentry;
using System;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Logs an exception, then reports it to Sentry. Without an initialized Sentry SDK the capture does nothing.
    /// </summary>
    public static class SentryHelper
    {
        public static void SendWarning(this Exception ex, string message, ILogger logger)
        {
            // A null logger only skips the log; the exception is still captured.
            logger?.LogWarning(ex, message);
            Capture(ex, message, SentryLevel.Warning, false);
        }

        public static void SendInternalWarning(this Exception ex, string message, ILogger logger)
        {
            logger?.LogWarning(ex, message);
            Capture(ex, message, SentryLevel.Warning, true);
        }

        public static void SendError(this Exception ex, string message, ILogger logger)
        {
            logger?.LogError(ex, message);
            Capture(ex, message, SentryLevel.Error, false);
        }

        private static void Capture(Exception ex, string message, SentryLevel level, bool isInternal)
        {
            // The scope callback sets up this one event only, so the level, message extra and tag
            // do not carry over to later captures.
            SentrySdk.CaptureException(ex, scope =>
            {
                scope.Level = level;
                scope.SetExtra("message", message);
                if (isInternal)
                {
                    scope.SetTag("internal", "true");
                }
            });
        }
    }
}
