/*
 * Gives out one lazily built factory that caches a LoggerService per category, each sharing the
 * factory's configuration object. The first read of Instance replaces all Trace listeners with a
 * LoggerTraceListener, so Trace output reaches the same log file. The minimum level is fixed when
 * the singleton is built: EnableInventorMcpLogs set to "1" enables Trace level, and any other
 * value leaves logging off.
 */
using JalbeMex.Mcp.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace JalbeMex.Mcp.Utilities
{
    /// <summary>
    /// Factory for creating and managing logger instances.
    /// </summary>
    public class LoggerServiceFactory : ILoggerFactory
    {
        private static readonly Lazy<LoggerServiceFactory> _instance =
            new(() => new LoggerServiceFactory());

        private readonly Dictionary<string, ILogger> _loggers = new();
        private readonly object _loggersLock = new();
        private LoggerConfiguration _configuration = new();
        private static bool _traceListenerRegistered = false;
        private static readonly object _traceListenerLock = new();

        public static LoggerServiceFactory Instance
        {
            get
            {
                EnsureTraceListenerRegistered();
                return _instance.Value;
            }
        }

        public LoggerConfiguration Configuration
        {
            get => _configuration;
            // Assigning null installs fresh defaults, whose minimum level is None, so loggers
            // created afterwards log nothing; loggers already cached keep the configuration object
            // they were built with.
            set => _configuration = value ?? new LoggerConfiguration();
        }

        private LoggerServiceFactory()
        {
            InitializeConfiguration();
        }

        private void InitializeConfiguration()
        {
            // Check for environment variables to configure logging

            if (Environment.GetEnvironmentVariable("EnableInventorMcpLogs") == "1")
            {
                // Trace is the lowest level, so every message passes IsEnabled; with None (6),
                // even Critical (5) fails the >= check and nothing is written.
                _configuration.MinimumLogLevel = LogLevel.Trace;
            }
            else
            {
                _configuration.MinimumLogLevel = LogLevel.None;
            }
        }

        public void AddProvider(ILoggerProvider provider)
        {
            // Not used in this simple implementation
        }

        public ILogger CreateLogger(string categoryName)
        {
            lock (_loggersLock)
            {
                // There is one logger per category name, so a second call with the same name
                // returns the cached instance.
                if (!_loggers.TryGetValue(categoryName, out var logger))
                {
                    logger = new LoggerService(categoryName, _configuration);
                    _loggers[categoryName] = logger;
                }
                return logger;
            }
        }

        /// <summary>
        /// Ensures the Trace listener is registered on the first call (thread-safe).
        /// </summary>
        private static void EnsureTraceListenerRegistered()
        {
            if (!_traceListenerRegistered)
            {
                lock (_traceListenerLock)
                {
                    if (!_traceListenerRegistered)
                    {
                        try
                        {
                            // The flag is set before the listener is built because its constructor
                            // reads Instance again; that nested call sees true and skips, and a
                            // failed registration is never retried.
                            _traceListenerRegistered = true;

                            // Register LoggerTraceListener to forward Debug.Assert and Trace messages to our logging system
                            // Remove all default listeners and add only our listener
                            var loggerTraceListener = new LoggerTraceListener();
                            Trace.Listeners.Clear();
                            Trace.Listeners.Add(loggerTraceListener);
                            Trace.AutoFlush = true;
                        }
                        catch
                        {
                            // Silently fail if Trace listener registration fails
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the cache is cleared; loggers already handed out keep writing, and later calls
        /// build new ones.
        /// </summary>
        public void Dispose()
        {
            lock (_loggersLock)
            {
                _loggers.Clear();
            }
        }
    }
}
