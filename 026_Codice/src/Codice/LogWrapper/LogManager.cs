/*
 * Static facade that forwards each logging call to NetLogger; the private constructor keeps it
 * from being instantiated. GetLogger builds a new NetLogger on every call instead of reusing one.
 */
using System.Collections.Generic;

namespace Codice.LogWrapper
{
    public class LogManager
    {
        private LogManager()
        {
        }

        public static ILog GetLogger(string name)
        {
            return new NetLogger(name);
        }

        public static ILog GetLogger(System.Type type)
        {
            return new NetLogger(type);
        }

        public static void SetThreadContextProperty(string propertyName, string value)
        {
            NetLogger.SetThreadContextProperty(propertyName, value);
        }

        public static List<string> GetLogFileAppenders()
        {
            return NetLogger.GetLogFileAppenders();
        }

        public static void Shutdown()
        {
            NetLogger.Shutdown();
        }
    }
}
