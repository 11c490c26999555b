/*
 * Gives each class a logging object that forwards to log4net, and sets up where log output goes.
 * GetLogger caches one wrapper per type name in a static dictionary, so repeated calls for the
 * same type return the same instance. configureLogOutput loads an XML configuration file and can
 * publish a log file path for it to use. addColoredConsoleAppender attaches console output to the
 * root logger, so events from every logger reach the console.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Config;
using log4net.Appender;
using System.IO;

namespace bravelia.Logging {

    public sealed class LogManager : ILog {

        /// <summary>
        /// Keyed by the type's ToString text, which for an ordinary class is its
        /// namespace-qualified name. It lives for the whole process, and entries are never removed.
        /// </summary>
        private static readonly IDictionary<string, ILog> mLoggers = new Dictionary<string, ILog>();
        private readonly log4net.ILog mLogger;

        private LogManager(log4net.ILog logger) {
            mLogger = logger;
        }

        public static ILog GetLogger(Type type) {
            var typeName = type.ToString();
            ILog logger;
            // On a cache hit no new log4net logger is requested. On a miss the chained assignment
            // stores the new wrapper and returns it in one step.
            lock(mLoggers) {
                if(!mLoggers.TryGetValue(typeName, out logger)) {
                    mLoggers[typeName] = logger = new LogManager(log4net.LogManager.GetLogger(type));
                }
            }
            return logger;
        }

        public static void configureLogOutput(string configFile, string logFileName=null) {
            // https://logging.apache.org/log4net/log4net-1.2.10/release/sdk/log4net.Appender.FileAppender.html
            if(!File.Exists(configFile)) {
                return;
            }
            // The property must be set before configuration runs, because file appenders read
            // their path when the configuration activates them. For "logs/app.log" the "logs"
            // folder is created first. For a bare "app.log" the directory part is empty, so no
            // folder is created.
            if(!string.IsNullOrEmpty(logFileName)) {
                var dir = Path.GetDirectoryName(logFileName);
                if(!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
                log4net.GlobalContext.Properties["LogFileName"] = logFileName;
            }
            // ConfigureAndWatch also re-reads the file whenever it changes on disk, so edits take
            // effect without a restart.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));
        }

        public static void addColoredConsoleAppender() {
            // The cast throws if the default repository is not a log4net Hierarchy. Attaching to
            // its root makes every logger's events reach this appender.
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            var appender = new ManagedColoredConsoleAppender();
            // Prints the date, then the level left-aligned and padded to five characters, then the
            // message.
            appender.Layout = new log4net.Layout.PatternLayout("%date %-5level %message%newline");
            // Each mapping gives one level its console colours, and only Fatal also sets a
            // background colour.
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors {
                Level = log4net.Core.Level.Fatal,
                ForeColor = ConsoleColor.White,
                BackColor = ConsoleColor.Red
            });
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors {
                Level = log4net.Core.Level.Error,
                ForeColor = ConsoleColor.Red
            });
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors {
                Level = log4net.Core.Level.Warn,
                ForeColor = ConsoleColor.Yellow
            });
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors {
                Level = log4net.Core.Level.Info,
                ForeColor = ConsoleColor.Green
            });
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors {
                Level = log4net.Core.Level.Debug,
                ForeColor = ConsoleColor.Cyan
            });
            // ActivateOptions applies the layout and colour mappings set above, so it must run
            // after them and before the appender is attached.
            appender.ActivateOptions();

            // Each call adds another appender to the root, so calling this method twice prints
            // every event twice.
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Members are implemented explicitly, so they can be reached only through an ILog
        /// reference, such as the one GetLogger returns. The enabled checks let callers skip
        /// building costly messages when a level is off.
        /// </summary>
        bool ILog.IsDebugEnabled {
            get { return mLogger.IsDebugEnabled; }
        }

        bool ILog.IsInfoEnabled {
            get { return mLogger.IsInfoEnabled; }
        }

        bool ILog.IsWarnEnabled {
            get { return mLogger.IsWarnEnabled; }
        }

        bool ILog.IsErrorEnabled {
            get { return mLogger.IsErrorEnabled; }
        }

        bool ILog.IsFatalEnabled {
            get { return mLogger.IsFatalEnabled; }
        }

        void ILog.Debug(object message) {
            mLogger.Debug(message);
        }

        void ILog.Debug(object message, Exception exception) {
            mLogger.Debug(message, exception);
        }

        /// <summary>
        /// Arguments pass through unchanged, and log4net formats them only if the level is enabled.
        /// </summary>
        void ILog.DebugFormat(string format, params object[] args) {
            mLogger.DebugFormat(format, args);
        }

        void ILog.Info(object message) {
            mLogger.Info(message);
        }

        void ILog.Info(object message, Exception exception) {
            mLogger.Info(message, exception);
        }

        void ILog.InfoFormat(string format, params object[] args) {
            mLogger.InfoFormat(format, args);
        }

        void ILog.Warn(object message) {
            mLogger.Warn(message);
        }

        void ILog.Warn(object message, Exception exception) {
            mLogger.Warn(message, exception);
        }

        void ILog.WarnFormat(string format, params object[] args) {
            mLogger.WarnFormat(format, args);
        }

        void ILog.Error(object message) {
            mLogger.Error(message);
        }

        void ILog.Error(object message, Exception exception) {
            mLogger.Error(message, exception);
        }

        void ILog.ErrorFormat(string format, params object[] args) {
            mLogger.ErrorFormat(format, args);
        }

        /// <summary>
        /// Fatal is the highest level, and the console appender above shows it as white on red.
        /// </summary>
        void ILog.Fatal(object message) {
            mLogger.Fatal(message);
        }

        void ILog.Fatal(object message, Exception exception) {
            mLogger.Fatal(message, exception);
        }

        void ILog.FatalFormat(string format, params object[] args) {
            mLogger.FatalFormat(format, args);
        }
    }
}
