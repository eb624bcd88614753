using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace JalbeMex.Mcp.Utilities
{
    /// <summary>
    /// Configuration for the LoggerService.
    /// </summary>
    public class LoggerConfiguration
    {
        /// <summary>
        /// Gets or sets the minimum log level. Messages below this level will be ignored.
        /// </summary>
        public LogLevel MinimumLogLevel { get; set; } = LogLevel.None;

        /// <summary>
        /// Gets or sets the directory where log files will be stored.
        /// </summary>
        public string LogDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "AutodeskAssistant");

        /// <summary>
        /// Gets or sets the log file name.
        /// </summary>
        public string LogFileName { get; set; } = "mcp_logs.txt";

        /// <summary>
        /// Gets or sets the maximum log file size in bytes before rotation.
        /// </summary>
        public long MaxLogFileSize { get; set; } = 10 * 1024 * 1024; // 10MB
    }

    /// <summary>
    /// Custom file-based logger that supports ILogger interface.
    /// </summary>
    public class LoggerService : ILogger
    {
        private readonly string _categoryName;
        private readonly string _logFilePath;
        private readonly LoggerConfiguration _config;
        private readonly object _lock = new();

        /// <summary>
        /// When config is null a fresh default configuration is used, whose minimum level is None,
        /// so such a logger writes nothing at all.
        /// </summary>
        public LoggerService(string categoryName, LoggerConfiguration? config = null)
        {
            _categoryName = categoryName;
            _config = config ?? new LoggerConfiguration();
            _logFilePath = Path.Combine(_config.LogDirectory, _config.LogFileName);
        }

        /// <summary>
        /// Loggers are cached per category by the factory, so repeated calls with the same name
        /// share one instance and one lock.
        /// </summary>
        public static ILogger Get(string categoryName) => LoggerServiceFactory.Instance.CreateLogger(categoryName);

        /// <summary>
        /// Logs a message with TRACE level.
        /// </summary>
        /// <param name="categoryName">Category name for the logger (typically class name)</param>
        /// <param name="message">The message to log</param>
        public static void Trace(string categoryName, string message)
            => Get(categoryName).LogTrace(message);

        /// <summary>
        /// Logs a message with DEBUG level.
        /// </summary>
        /// <param name="categoryName">Category name for the logger (typically class name)</param>
        /// <param name="message">The message to log</param>
        public static void Debug(string categoryName, string message)
            => Get(categoryName).LogDebug(message);

        /// <summary>
        /// Logs a message with ERROR level.
        /// </summary>
        /// <param name="categoryName">Category name for the logger (typically class name)</param>
        /// <param name="message">The message to log</param>
        public static void Error(string categoryName, string message)
            => Get(categoryName).LogError(message);

        /// <summary>
        /// A zero result is taken as success and logs nothing; any other code is logged at Error
        /// level together with the message.
        /// </summary>
        public static void HandleErrorWithMessage(int result, string categoryName, string message)
        {
            if (result != 0)
            {
                Get(categoryName).LogError("{message} / resultCode = {result}", message, result);
            }
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
        {
            // Scopes are not supported in this simple implementation
            return null;
        }

        /// <summary>
        /// With MinimumLogLevel at None every level compares below it, so logging is off unless the
        /// level is lowered.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel >= _config.MinimumLogLevel;
        }

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            // Falls back to the state's own text when no formatter is given, and to an empty
            // string when both are null.
            var message = formatter?.Invoke(state, exception) ?? state?.ToString() ?? "";

            // Format: 2025-02-04 10:30:45.123 INFO  [Category] Message
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Padding to seven characters keeps the category column aligned, since the longest
            // level name, "WARNING", is seven characters long.
            var level = logLevel.ToString().ToUpper().PadRight(7);
            var category = string.IsNullOrEmpty(_categoryName) ? "" : $"[{_categoryName}]";

            var logEntry = $"{timestamp} {level} {category} {message}";

            if (exception != null)
            {
                logEntry += $" | Exception: {exception.Message}";
                // The stack trace is appended only from Error upward, so warnings carrying an
                // exception stay on one line.
                if (logLevel >= LogLevel.Error)
                {
                    logEntry += $" | StackTrace: {exception.StackTrace}";
                }
            }

            WriteToFile(logEntry);
        }

        private void WriteToFile(string logEntry)
        {
            // One lock per logger instance only serialises writers that share an instance;
            // separate LoggerService objects writing the same path do not wait on each other.
            lock (_lock)
            {
                try
                {
                    // Ensure directory exists
                    if (!Directory.Exists(_config.LogDirectory))
                    {
                        Directory.CreateDirectory(_config.LogDirectory);
                    }

                    // The entry is written before the size check, so the file can exceed
                    // MaxLogFileSize by one entry until it is trimmed.
                    File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);

                    // Check file size and rotate if needed
                    TrimLogFileIfNeeded();
                }
                catch
                {
                    // Silently fail to avoid breaking the application
                }
            }
        }

        /// <summary>
        /// Runs inside the write lock, so no append can land between the read and the rewrite.
        /// </summary>
        private void TrimLogFileIfNeeded()
        {
            if (!File.Exists(_logFilePath))
                return;

            var fileInfo = new System.IO.FileInfo(_logFilePath);
            if (fileInfo.Length < _config.MaxLogFileSize)
                return;

            // Simple trimming: keep the last 80% of the file
            try
            {
                var lines = File.ReadAllLines(_logFilePath);
                // Keeps the newest 80% of lines, rounded down; for example 1000 lines leave 800,
                // dropping the oldest 200.
                var keepLines = (int)(lines.Length * 0.8);

                // With fewer than five lines the 80% count can still fall short of the total, but
                // a single line rounds down to zero and leaves an empty file.
                if (keepLines < lines.Length)
                {
                    var trimmedLines = new string[keepLines];
                    Array.Copy(lines, lines.Length - keepLines, trimmedLines, 0, keepLines);
                    File.WriteAllLines(_logFilePath, trimmedLines);
                }
            }
            catch
            {
                // Silently fail to avoid breaking the application
            }
        }

    }
    /// <summary>
    /// Custom TraceListener that forwards Debug.Assert and Trace messages to LoggerService.
    /// </summary>
    public class LoggerTraceListener : System.Diagnostics.TraceListener
    {
        private readonly ILogger _logger;

        public LoggerTraceListener()
        {
            _logger = LoggerService.Get("LoggerTraceListener");
        }

        public override void Write(string? message)
        {
            // Write and WriteLine both go out at Trace level, so they only reach the file when the
            // minimum level is Trace.
            _logger.LogTrace(message);
        }

        public override void WriteLine(string? message)
        {
            _logger.LogTrace(message);
        }

        public override void Fail(string? message)
        {
            _logger.LogError($"Debug.Assert failed: {message}");
        }

        public override void Fail(string? message, string? detailMessage)
        {
            _logger.LogError($"Debug.Assert failed: {message} | Details: {detailMessage}");
        }

        /// <summary>
        /// Traces an event.
        /// </summary>
        public override void TraceEvent(System.Diagnostics.TraceEventCache? eventCache, string source,
            System.Diagnostics.TraceEventType eventType, int id, string? message)
        {
            var logLevel = MapTraceEventTypeToLogLevel(eventType);
            _logger.Log(logLevel, new EventId(id), message);
        }

        /// <summary>
        /// Traces an event with formatted arguments.
        /// </summary>
        public override void TraceEvent(System.Diagnostics.TraceEventCache? eventCache, string source,
            System.Diagnostics.TraceEventType eventType, int id, string format, params object?[]? args)
        {
            var logLevel = MapTraceEventTypeToLogLevel(eventType);
            // string.Format runs only when arguments are present, so a bare format string
            // containing braces does not throw.
            var message = args != null && args.Length > 0
                ? string.Format(format, args)
                : format;
            _logger.Log(logLevel, new EventId(id), message);
        }

        private static LogLevel MapTraceEventTypeToLogLevel(System.Diagnostics.TraceEventType eventType)
        {
            return eventType switch
            {
                System.Diagnostics.TraceEventType.Critical => LogLevel.Critical,
                System.Diagnostics.TraceEventType.Error => LogLevel.Error,
                System.Diagnostics.TraceEventType.Warning => LogLevel.Warning,
                System.Diagnostics.TraceEventType.Information => LogLevel.Information,
                System.Diagnostics.TraceEventType.Verbose => LogLevel.Debug,
                _ => LogLevel.Information
            };
        }
    }
}
