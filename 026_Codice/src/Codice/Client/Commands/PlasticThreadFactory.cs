/*
 * Creates threads that are named, marked as background and given a culture through Localization,
 * then returned without being started. The overloads without a name use a fixed default name.
 */
using System.Threading;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class PlasticThreadFactory
    {
        public static Thread CreateNewThread(
            ParameterizedThreadStart threadStart,
            string name)
        {
            Thread result = new Thread(threadStart);
            SetupThread(result, name);
            return result;
        }

        public static Thread CreateNewThread(
            ThreadStart threadStart,
            string name)
        {
            Thread result = new Thread(threadStart);
            SetupThread(result, name);
            return result;
        }

        public static Thread CreateNewThread(ParameterizedThreadStart threadStart)
        {
            return CreateNewThread(threadStart, DEFAULT_THREAD_NAME);
        }

        public static Thread CreateNewThread(ThreadStart threadStart)
        {
            return CreateNewThread(threadStart, DEFAULT_THREAD_NAME);
        }

        /// <summary>
        /// Background threads do not keep the process alive, so these workers end when all
        /// foreground threads do; the caller must still call Start.
        /// </summary>
        static void SetupThread(Thread thread, string name)
        {
            thread.Name = name;
            thread.IsBackground = true;
            Localization.SetThreadCulture(thread);
        }

        const string DEFAULT_THREAD_NAME = "Plastic SCM worker thread";
    }
}
