/*
 * Declares five levels, Trace to Error, each taking a fixed message or a format string with
 * arguments. Info, Warning and Error also take an exception alone; Warning and Error take an
 * exception with a message, and only Error takes an exception with a format and arguments.
 */
using System;

namespace Brirelor.Common.Abstractions
{
    /// <summary>
    /// Named logger used across the application. Instances come from <c>LogWrapper.GetLogger</c>.
    /// </summary>
    public interface ILogger
    {
        void LogTrace(string message);
        void LogTrace(string format, params object[] args);

        void LogDebug(string message);
        void LogDebug(string format, params object[] args);

        void LogInfo(string message);
        void LogInfo(string format, params object[] args);
        void LogInfo(Exception exception);

        void LogWarning(string message);
        void LogWarning(string format, params object[] args);
        void LogWarning(Exception exception);
        void LogWarning(Exception exception, string message);

        void LogError(string message);
        void LogError(string format, params object[] args);
        void LogError(Exception exception);
        void LogError(Exception exception, string message);
        void LogError(Exception exception, string format, params object[] args);
    }
}
