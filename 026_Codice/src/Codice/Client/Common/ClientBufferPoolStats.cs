/*
 * Logs a buffer pool's configuration and statistics at debug level on a recurring
 * System.Threading.Timer. Start builds the timer with the pool as its state object, and Stop
 * disposes the timer to end the logging.
 */
using System.Threading;
using Codice.Utils.Buffers;

namespace Codice.Client.Common
{
    public class ClientBufferPoolStats
    {
        public static ClientBufferPoolStats Start(int intervalMinutes, FlexibleBufferPool bufferPool)
        {
            // Minutes are turned into milliseconds; 5 gives 300000. A value of 0 or below falls
            // back to 30 minutes (1800000 ms).
            int statsFrequencyMilis = GetStatsFrequencyInMinutes(intervalMinutes) * 
			                          60 * 1000;

            // Due time and period are equal, so the first report comes after one full interval,
            // not right away.
            return new ClientBufferPoolStats(new Timer(
                PrintStats, 
                bufferPool, 
                statsFrequencyMilis, 
                statsFrequencyMilis));
        }

        public void Stop()
        {
            mStatsTimer.Dispose();
        }

        static int GetStatsFrequencyInMinutes(int statsFrequencyInMinutes)
        {
            return statsFrequencyInMinutes <= 0 ? 30 : statsFrequencyInMinutes;
        }

        /// <summary>
        /// Runs on a thread-pool thread; exceptions are caught and logged because an unhandled one
        /// there would end the process.
        /// </summary>
        static void PrintStats(object state)
        {
            FlexibleBufferPool bufferPool = (FlexibleBufferPool)state;

            try
            {
                foreach(string row in bufferPool.GetConfig())
                {
                    mLog.Debug(row);
                }
                
                foreach(string row in bufferPool.GetStats())
                {
                    mLog.Debug(row);
                }
            }
            catch(System.Exception ex)
            {
                mLog.ErrorFormat(
                    "Buffer pool stats cannot be printed. Error:{0}{1}{2}", 
                    ex.Message,
                    System.Environment.NewLine,
                    ex.StackTrace);
            }
        }

        ClientBufferPoolStats(Timer timer)
        {
            mStatsTimer = timer;
        }

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("BufferPool");

        /// <summary>
        /// Keeps the timer so that Stop can dispose it.
        /// </summary>
        readonly Timer mStatsTimer;
    }
}
