/*
 * Writes log entries for the whole program through one shared Logger instance, and each static Log
 * method forwards to the private Write with a fixed level. Write drops entries below UseLogLevel,
 * appends the rest to a file under a lock, then raises NewLogMessage and hands back its task. Only
 * the Async variants return that task to the caller. ExecutionTimer reuses LogInfo to log slow
 * operations when it is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace VisuPress.Logging
{
    /// <summary>
    /// The log every part writes to. A message at or above UseLogLevel is appended to the file
    /// OutputPath/DefaultOutputFilename and handed to NewLogMessage; one below it is dropped.
    /// </summary>
    public class Logger
    {
        #region Private fields

        /// <summary>
        /// Created once with the type. The static Log methods and GetInstance all reach this same
        /// object, so a setting such as UseLogLevel that is changed through it applies to every
        /// caller.
        /// </summary>
        private static readonly Logger m_Instance = new Logger();
        /// <summary>
        /// Serializes the file appends of threads writing at the same time, so that entries within
        /// this process are not interleaved.
        /// </summary>
        private readonly object m_WriteLock = new object();

        #endregion

        #region Properties

        public static Logger GetInstance()
        {
            return m_Instance;
        }

        public string OutputPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public string DefaultOutputFilename { get; set; } = "VisuPress.vplog";

        public LogLevel UseLogLevel { get; set; } = LogLevel.Information;

        public event NotifyNewLogMessage NewLogMessage;

        /// <summary>
        /// The JSON options VisuPress reads and writes its own JSON files with.
        /// </summary>
        public static JsonSerializerOptions JsonSerializerOptions { get; } = new JsonSerializerOptions();

        #endregion

        #region Static log methods

        public static void LogException(string message, Exception exception = null) { m_Instance.Write(LogLevel.Exception, message, exception); }
        public static void LogError(string message, Exception exception = null) { m_Instance.Write(LogLevel.Error, message, exception); }
        public static void LogWarn(string message, Exception exception = null) { m_Instance.Write(LogLevel.Warning, message, exception); }
        public static void LogInfo(string message, Exception exception = null) { m_Instance.Write(LogLevel.Information, message, exception); }
        public static void Information(string message) { m_Instance.Write(LogLevel.Information, message, null); }
        public static void LogBenchmark(string message) { m_Instance.Write(LogLevel.Benchmark, message, null); }

        public static Task LogExceptionAsync(string message, Exception exception = null) { return m_Instance.Write(LogLevel.Exception, message, exception); }
        public static Task LogErrorAsync(string message, Exception exception = null) { return m_Instance.Write(LogLevel.Error, message, exception); }
        public static Task LogWarnAsync(string message, Exception exception = null) { return m_Instance.Write(LogLevel.Warning, message, exception); }
        public static Task LogInfoAsync(string message, Exception exception = null) { return m_Instance.Write(LogLevel.Information, message, exception); }
        public static Task LogDebugAsync(string message, Exception exception = null) { return m_Instance.Write(LogLevel.Debug, message, exception); }
        public static Task LogHardwareAsync(string message) { return m_Instance.Write(LogLevel.Hardware, message, null); }

        /// <summary>
        /// Logs the message as information when the returned object is disposed at least
        /// minimumDuration (default one second) after this call.
        /// </summary>
        public static IDisposable LogInfoWhenExecutionTakesAtLestTimeSpanAsync(string message, TimeSpan? minimumDuration = null)
        {
            return new ExecutionTimer(message, minimumDuration ?? TimeSpan.FromSeconds(1));
        }

        #endregion

        #region Writing

        private Task Write(LogLevel logLevel, string message, Exception exception)
        {
            // Compares the enum's numeric values: a level lower than UseLogLevel returns at once,
            // without a file write or an event.
            if (logLevel < UseLogLevel) return Task.CompletedTask;

            string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {message}";
            // The exception's ToString, with its stack trace, goes on the lines after the message.
            if (exception != null) entry += Environment.NewLine + exception;

            try
            {
                lock (m_WriteLock)
                {
                    // Creating the folder on each write lets OutputPath be changed to a folder
                    // that does not exist yet.
                    Directory.CreateDirectory(OutputPath);
                    File.AppendAllText(Path.Combine(OutputPath, DefaultOutputFilename), entry + Environment.NewLine);
                }
            }
            catch (Exception exc)
            {
                // A failing write is not thrown to the caller; the entry only goes to the debugger
                // output, and the event below is still raised.
                Debug.WriteLine($"Log entry not written: {exc.Message}{Environment.NewLine}{entry}");
            }

            // Raised outside the lock. With several handlers, the delegate call returns only the
            // task of the last one; with no handler, a completed task is returned.
            return NewLogMessage?.Invoke(entry, logLevel) ?? Task.CompletedTask;
        }

        private sealed class ExecutionTimer : IDisposable
        {
            private readonly string m_Message;
            private readonly TimeSpan m_MinimumDuration;
            /// <summary>
            /// Starts when the timer is created, which is the moment
            /// LogInfoWhenExecutionTakesAtLestTimeSpanAsync is called.
            /// </summary>
            private readonly Stopwatch m_Stopwatch = Stopwatch.StartNew();

            public ExecutionTimer(string message, TimeSpan minimumDuration)
            {
                m_Message = message;
                m_MinimumDuration = minimumDuration;
            }

            public void Dispose()
            {
                // Example: with the default of one second, a Dispose after 1234 ms logs "message
                // (1234 ms)" at Information level, so it is still dropped when UseLogLevel is
                // higher; a Dispose after 800 ms logs nothing.
                if (m_Stopwatch.Elapsed >= m_MinimumDuration)
                    LogInfo($"{m_Message} ({m_Stopwatch.Elapsed.TotalMilliseconds:F0} ms)");
            }
        }

        #endregion
    }
}
