/*
 * Every public call funnels into Write, which sends one event with an optional exception to the
 * NLog logger of the given name and, on request, echoes the message text. Initialise replaces
 * NLog's whole configuration with a single file target, and Shutdown hands off to
 * LogManager.Shutdown.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Tools.Logging
{
    /// <summary>
    /// Static logging facade over NLog. Each caller names its logger; until Initialise is called
    /// nothing is written. Where a call passes toConsole as true, the message is also written to
    /// the console.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes every logger at or above the given level to "directory\logger name.log".
        /// </summary>
        public static void Initialise(string directory, LogLevel level)
        {
            // A new configuration replaces any earlier one, so calling Initialise again keeps only
            // the latest directory and level.
            var config = new LoggingConfiguration();
            // "${logger}" gives one file per logger name: logger "Core" with directory "C:\logs"
            // writes "C:\logs\Core.log", and the exception text is appended on a new line only
            // when an event carries one.
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(directory, "${logger}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}"
            };
            // Events below the given level are dropped; with Info, Info, Warn, Error and Fatal are
            // written, Debug and Trace are not.
            config.AddRule(level, LogLevel.Fatal, file);
            LogManager.Configuration = config;
        }

        public static void Shutdown()
        {
            LogManager.Shutdown();
        }

        public static void Trace(string logger, string message)
        {
            Write(LogLevel.Trace, logger, null, message, false);
        }

        public static void Debug(string logger, string message, bool toConsole = false)
        {
            Write(LogLevel.Debug, logger, null, message, toConsole);
        }

        public static void Info(string logger, string message)
        {
            Write(LogLevel.Info, logger, null, message, false);
        }

        public static void Warn(string logger, string message, Exception? exception = null)
        {
            Write(LogLevel.Warn, logger, exception, message, false);
        }

        public static void Error(string logger, string message)
        {
            Write(LogLevel.Error, logger, null, message, false);
        }

        public static void Error(string logger, Exception exception, string? message = null)
        {
            // With no message given, the exception's own Message is used as the text.
            Write(LogLevel.Error, logger, exception, message ?? exception.Message, false);
        }

        public static void Error(string logger, Exception exception, bool toConsole, string message)
        {
            Write(LogLevel.Error, logger, exception, message, toConsole);
        }

        public static void Fatal(string logger, Exception exception, bool toConsole, string message)
        {
            Write(LogLevel.Fatal, logger, exception, message, toConsole);
        }

        private static void Write(LogLevel level, string logger, Exception? exception, string message, bool toConsole)
        {
            // The exception stays null for the overloads that take none.
            LogManager.GetLogger(logger).Log(new LogEventInfo(level, logger, message) { Exception = exception });
            if (toConsole)
            {
                // Only the message reaches the console, never the exception details.
                Console.WriteLine(message);
            }
        }
    }
}
