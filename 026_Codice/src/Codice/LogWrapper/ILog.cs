/*
 * Logging wrapper with Debug, Info, Warn, Error and Fatal levels. Each level takes either an
 * object message or a format string with arguments.
 */
using System;

namespace Codice.LogWrapper
{
    public interface ILog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);

        void Info(object message);
        void InfoFormat(string format, params object[] args);

        void Warn(object message);
        void WarnFormat(string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);

        void Fatal(object message);
        void FatalFormat(string format, params object[] args);

        /// <summary>
        /// Only Debug, Info and Warn have level checks here. Callers can use them to skip building
        /// costly messages at those levels.
        /// </summary>
        bool IsDebugEnabled();
        bool IsInfoEnabled();
        bool IsWarnEnabled();
    }
}
