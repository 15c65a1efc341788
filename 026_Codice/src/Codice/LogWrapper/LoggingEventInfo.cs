/*
 * Pairs a log4net event with the context properties captured on the thread that logged it, so both
 * travel together through the background appender's queue; the private constructor leaves Build as
 * the only way to create one.
 */
using log4net.Core;

namespace Codice.LogWrapper
{
    public class LoggingEventInfo
    {
        public readonly LoggingEvent LoggingEvent;
        public readonly ContextPropertyInfo[] ContextProperties;

        LoggingEventInfo(LoggingEvent loggingEvent, ContextPropertyInfo[] contextProperties)
        {
            LoggingEvent = loggingEvent;
            ContextProperties = contextProperties;
        }

        public static LoggingEventInfo Build(
            LoggingEvent loggingEvent, ContextPropertyInfo[] contextProperties)
        {
            SaveOriginalThreadName(loggingEvent);
            return new LoggingEventInfo(loggingEvent, contextProperties);
        }

        static void SaveOriginalThreadName(LoggingEvent loggingEvent)
        {
            if (loggingEvent == null)
                return;

            // Reading ThreadName on the logging thread lets log4net record that thread's name in
            // the event before the event is handled on another thread.
            string originalName = loggingEvent.ThreadName;
        }
    }
}
