/*
 * Wraps one log4net logger behind the program's ILog and gathers the static calls that set up the
 * log4net repository tied to this assembly. Each instance passes every level call and enabled
 * check straight to its log4net logger, so formatting and filtering follow whatever configuration
 * is loaded. The configuration is read from an XML file into the same repository that the name
 * constructor draws loggers from. Properties meant for layouts are set before that read, and
 * Shutdown ends logging.
 */
using System;
using System.Collections.Generic;
using System.IO;

using log4net;
using log4net.Appender;

namespace Codice.LogWrapper
{
    /// <summary>
    /// ILog over a log4net logger, and the log4net set-up calls LogManager and Configurator
    /// hand on.
    /// </summary>
    public class NetLogger : ILog
    {
        public NetLogger(string name)
        {
            // Takes the logger from the repository of this assembly, the same one the static
            // Configure calls load, so named loggers follow that configuration.
            mLog = log4net.LogManager.GetLogger(typeof(NetLogger).Assembly, name);
        }

        public NetLogger(Type type)
        {
            mLog = log4net.LogManager.GetLogger(type);
        }

        public void Debug(object message) { mLog.Debug(message); }
        /// <summary>
        /// The format and arguments go to log4net unformatted, so the text is built only when debug
        /// is enabled.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { mLog.DebugFormat(format, args); }

        public void Info(object message) { mLog.Info(message); }
        public void InfoFormat(string format, params object[] args) { mLog.InfoFormat(format, args); }

        public void Warn(object message) { mLog.Warn(message); }
        public void WarnFormat(string format, params object[] args) { mLog.WarnFormat(format, args); }

        public void Error(object message) { mLog.Error(message); }
        public void Error(object message, Exception exception) { mLog.Error(message, exception); }
        public void ErrorFormat(string format, params object[] args) { mLog.ErrorFormat(format, args); }

        public void Fatal(object message) { mLog.Fatal(message); }
        public void FatalFormat(string format, params object[] args) { mLog.FatalFormat(format, args); }

        /// <summary>
        /// Callers can test these before building costly messages; they reflect the levels of the
        /// loaded configuration.
        /// </summary>
        public bool IsDebugEnabled() { return mLog.IsDebugEnabled; }
        public bool IsInfoEnabled() { return mLog.IsInfoEnabled; }
        public bool IsWarnEnabled() { return mLog.IsWarnEnabled; }

        internal static void Configure(string path)
        {
            log4net.Config.XmlConfigurator.Configure(
                log4net.LogManager.GetRepository(typeof(NetLogger).Assembly), new FileInfo(path));
        }

        internal static void ConfigureAndWatch(string path)
        {
            // Unlike Configure, this keeps watching the file and reloads the configuration when it
            // changes.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(
                log4net.LogManager.GetRepository(typeof(NetLogger).Assembly), new FileInfo(path));
        }

        /// <summary>
        /// The properties are set before the file is read, so its layouts can name them.
        /// </summary>
        internal static void ConfigureAndWatchWithCustomProperties(
            string path, Dictionary<string, string> customLogProperties)
        {
            // A null dictionary sets nothing; a key already present is overwritten with the new
            // value.
            if (customLogProperties != null)
            {
                foreach (KeyValuePair<string, string> property in customLogProperties)
                    GlobalContext.Properties[property.Key] = property.Value;
            }

            ConfigureAndWatch(path);
        }

        internal static void SetThreadContextProperty(string propertyName, string value)
        {
            // The value is kept per thread, so it shows only in events logged from the calling
            // thread.
            ThreadContext.Properties[propertyName] = value;
        }

        /// <summary>
        /// The files the configured file appenders write to.
        /// </summary>
        internal static List<string> GetLogFileAppenders()
        {
            List<string> result = new List<string>();

            foreach (IAppender appender in
                log4net.LogManager.GetRepository(typeof(NetLogger).Assembly).GetAppenders())
            {
                FileAppender fileAppender = appender as FileAppender;

                // Only FileAppender and its subclasses name a file, and those with no file set are
                // left out; the list is empty when none qualify.
                if (fileAppender != null && !string.IsNullOrEmpty(fileAppender.File))
                    result.Add(fileAppender.File);
            }

            return result;
        }

        internal static void Shutdown()
        {
            log4net.LogManager.Shutdown();
        }

        readonly log4net.ILog mLog;
    }
}
