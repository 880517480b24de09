/*
 * Provides process-wide logging on top of NLog. Initialize creates a single provider, which loads
 * NLog.config from the folder of the executing assembly and sets that configuration's logspath
 * variable to the given directory. Loggers are handed out as LogAdapter objects wrapping NLog
 * loggers, named by a type's full name or by a given string. When the directory is null or empty,
 * every logger returned is an NLog null logger. Before Initialize, GetLogFor returns null.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;
using ILogger = Snap.Windows.Adapter.Server.Utilities.ILogger;

namespace Snap.Windows.Adapter.Server.Utilities
{
    internal class NLogProvider
    {
        #region LogAdapter: ILogger

        /// <summary>
        /// Passes each call to the NLog method of the same name and arguments, one to one.
        /// </summary>
        private class LogAdapter : ILogger
        {
            private readonly NLog.Logger _instance;

            public LogAdapter(NLog.Logger instance)
            {
                _instance = instance;
            }

            public void Debug(string message)
            {
                _instance.Debug(message);
            }

            public void Debug(string message, params object[] args)
            {
                _instance.Debug(message, args);
            }

            public void Debug(Exception exception, string message, params object[] args)
            {
                _instance.Debug(exception, message, args);
            }

            public void Error(string message)
            {
                _instance.Error(message);
            }

            public void Error(string message, params object[] args)
            {
                _instance.Error(message, args);
            }

            public void Error(Exception exception, string message, params object[] args)
            {
                _instance.Error(exception, message, args);
            }

            public void Info(string message)
            {
                _instance.Info(message);
            }

            public void Info(string message, params object[] args)
            {
                _instance.Info(message, args);
            }

            public void Info(Exception exception, string message, params object[] args)
            {
                _instance.Info(exception, message, args);
            }

            public void Trace(string message)
            {
                _instance.Trace(message);
            }

            public void Trace(string message, params object[] args)
            {
                _instance.Trace(message, args);
            }

            public void Trace(Exception exception, string message, params object[] args)
            {
                _instance.Trace(exception, message, args);
            }

            public void Warn(string message)
            {
                _instance.Warn(message);
            }

            public void Warn(string message, params object[] args)
            {
                _instance.Warn(message, args);
            }

            public void Warn(Exception exception, string message, params object[] args)
            {
                _instance.Warn(exception, message, args);
            }
        }

        #endregion


        private static NLogProvider _instance;

        private readonly bool _nullLogging;

        /// <summary>
        /// Configuration errors are written to the console and swallowed, so construction never
        /// throws; NLog keeps whatever configuration it had before.
        /// </summary>
        private NLogProvider(string logsDirectory)
        {
            try
            {
                var assemblyLocation = Assembly.GetExecutingAssembly().Location;
                var mainFolder = Path.GetDirectoryName(assemblyLocation);
                var configPath = Path.Combine(mainFolder, "NLog.config");

                if (File.Exists(configPath))
                {
                    Console.Out.WriteLine("Logger config file found in: " + configPath);
                    Console.Out.Flush();

                    LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(configPath);
                    // The logs directory reaches NLog only through this variable, so it has no
                    // effect when the config file is missing.
                    LogManager.Configuration.Variables["logspath"] = logsDirectory;
                }
                else
                {
                    Console.Error.WriteLine("Failed to load NLog configuration file.");
                    Console.Error.Flush();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Failed to load NLog configuration file. Exception: " + e);
                Console.Error.Flush();
            }

            // Decided apart from whether the config loaded: an empty directory gives null loggers
            // even with a valid config file.
            _nullLogging = string.IsNullOrEmpty(logsDirectory);
        }

        public static void Initialize(string logsDirectory)
        {
            // Only the first call creates the provider; later calls, even with a different
            // directory, are ignored.
            if (_instance == null) _instance = new NLogProvider(logsDirectory);
        }

        public static ILogger GetLogFor<T>()
        {
            // Returns null until Initialize has run, which is why callers retry when they get a
            // null logger.
            return _instance?.GetLogInstanceFor<T>();
        }

        public static ILogger GetLogFor(string name)
        {
            return _instance?.GetLogInstanceFor(name);
        }

        private ILogger GetLogInstanceFor<T>()
        {
            // A new adapter is created on each call; nothing is cached here.
            return new LogAdapter(_nullLogging ? LogManager.CreateNullLogger() : LogManager.GetLogger(typeof(T).FullName));
        }

        private ILogger GetLogInstanceFor(string name)
        {
            return new LogAdapter(_nullLogging ? LogManager.CreateNullLogger() : LogManager.GetLogger(name));
        }
    }
}
