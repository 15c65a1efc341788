using System;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Builds the speed and remaining time text of a transfer. The speed is averaged over the
    /// calls: each new measure weighs smoothingFactor and the previous average the rest, so one
    /// slow moment does not swing the estimate.
    /// </summary>
    public static class BuildProgressSpeedAndRemainingTime
    {
        public class ProgressData
        {
            public ProgressData(DateTime startTime)
            {
                mStartTime = startTime;
                mbStarted = true;
            }

            public void StartTimerIfNotStarted(DateTime now)
            {
                if (mbStarted && mLastTransferred > 0)
                    return;

                mStartTime = now;
                mbStarted = true;
            }

            internal DateTime StartTime { get { return mStartTime; } }
            internal double AverageSpeed;
            internal long mLastTransferred;

            DateTime mStartTime;
            bool mbStarted;
        }

        /// <summary>
        /// "{speed}/s" followed by the remaining message formatted with the remaining time
        /// (hh:mm:ss); empty until something was transferred.
        /// </summary>
        public static string ForTransfer(
            ProgressData progressData,
            DateTime now,
            long totalSize,
            long transferredSize,
            double smoothingFactor,
            string remainingMessage)
        {
            double elapsedSeconds = (now - progressData.StartTime).TotalSeconds;

            if (transferredSize <= 0 || elapsedSeconds <= 0)
                return string.Empty;

            double speed = transferredSize / elapsedSeconds;

            progressData.AverageSpeed = progressData.AverageSpeed == 0 ?
                speed :
                smoothingFactor * speed + (1 - smoothingFactor) * progressData.AverageSpeed;
            progressData.mLastTransferred = transferredSize;

            TimeSpan remaining = TimeSpan.FromSeconds(
                Math.Max(0, totalSize - transferredSize) / progressData.AverageSpeed);

            return string.Format("{0}/s {1}",
                BaseServices.GetFileSizeStr((long)progressData.AverageSpeed),
                string.Format(remainingMessage, string.Format("{0:00}:{1:00}:{2:00}",
                    (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds)));
        }
    }
}
