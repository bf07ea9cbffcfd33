/*
 * Hands out one logger per name and turns every log call into a line with local time, thread id,
 * level, name and text. Each line is appended, under a lock shared by all loggers, to a file named
 * after the day of its timestamp in the log folder. Failures to reach the file are swallowed, so
 * logging does not throw I/O or access errors at its callers.
 */
using Brirelor.Common.Abstractions;
using Shared.Helpers;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Gives named loggers that write to one daily file under <see cref="EnvHelper.BrirelorAppLogFolder"/>.
    /// </summary>
    public static class LogWrapper
    {
        /// <summary>
        /// Loggers are cached, so asking again for a name returns the same instance from any
        /// thread.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ILogger> _loggers = new ConcurrentDictionary<string, ILogger>();
        /// <summary>
        /// One lock for every logger, so lines written at once by several threads of this process
        /// are appended one after another instead of mixing.
        /// </summary>
        private static readonly object _fileLock = new object();

        public static ILogger GetLogger(string name)
        {
            // A null name maps to the empty name, so GetLogger(null) and GetLogger("") give the
            // same logger.
            return _loggers.GetOrAdd(name ?? string.Empty, n => new FileLogger(n));
        }

        private static void Write(string level, string name, string text)
        {
            // One timestamp feeds both the line and the file name, so a line stamped just before
            // midnight goes into that day's file even if the append happens after midnight.
            var now = DateTime.Now;
            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {level} {name}: {text}{Environment.NewLine}";
            try
            {
                lock (_fileLock)
                {
                    // The folder is created on every write, so logging resumes if the folder is
                    // deleted while the program runs.
                    Directory.CreateDirectory(EnvHelper.BrirelorAppLogFolder);
                    File.AppendAllText(Path.Combine(EnvHelper.BrirelorAppLogFolder, $"Brirelor_{now:yyyyMMdd}.log"), line);
                }
            }
            catch (IOException)
            {
                // Logging never breaks the caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private sealed class FileLogger : ILogger
        {
            private readonly string _name;

            public FileLogger(string name)
            {
                _name = name;
            }

            private static string Format(string format, object[] args)
            {
                // Without arguments the text is written as it is, so a message with braces, such
                // as "a {b}", does not go through string.Format and cannot fail there.
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }

            public void LogTrace(string message) => Write("TRACE", _name, message);
            public void LogTrace(string format, params object[] args) => Write("TRACE", _name, Format(format, args));

            public void LogDebug(string message) => Write("DEBUG", _name, message);
            public void LogDebug(string format, params object[] args) => Write("DEBUG", _name, Format(format, args));

            public void LogInfo(string message) => Write("INFO", _name, message);
            public void LogInfo(string format, params object[] args) => Write("INFO", _name, Format(format, args));
            /// <summary>
            /// A null exception writes a line with empty text.
            /// </summary>
            public void LogInfo(Exception exception) => Write("INFO", _name, exception?.ToString());

            public void LogWarning(string message) => Write("WARN", _name, message);
            public void LogWarning(string format, params object[] args) => Write("WARN", _name, Format(format, args));
            public void LogWarning(Exception exception) => Write("WARN", _name, exception?.ToString());
            /// <summary>
            /// The message comes first and the exception text follows after a space.
            /// </summary>
            public void LogWarning(Exception exception, string message) => Write("WARN", _name, $"{message} {exception}");

            public void LogError(string message) => Write("ERROR", _name, message);
            public void LogError(string format, params object[] args) => Write("ERROR", _name, Format(format, args));
            public void LogError(Exception exception) => Write("ERROR", _name, exception?.ToString());
            public void LogError(Exception exception, string message) => Write("ERROR", _name, $"{message} {exception}");
            public void LogError(Exception exception, string format, params object[] args) => Write("ERROR", _name, $"{Format(format, args)} {exception}");
        }
    }
}
