using System;
using System.Timers;

using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.Commands;
using Codice.Client.GameUI.Checkin;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Polls a partial check-in's progress once per second while it runs and prints the stage,
    /// the upload ("uploaded of total", speed, remaining time) and the file being uploaded, as
    /// a STAGE message. When the output is redirected a line is printed only when its text
    /// changed, so a log does not fill with repeats. Stop may be called more than once.
    /// </summary>
    internal class PrintCheckinProgress
    {
        internal void Start(
            CheckinUploadProgressRender render,
            PartialCheckinCmdImpl checkin,
            ICmdNotifier notifier,
            bool bIsOutputRedirected,
            string wkPath)
        {
            mRender = render;
            mCheckin = checkin;
            mNotifier = notifier;
            mbIsOutputRedirected = bIsOutputRedirected;
            mWkPath = wkPath;
            mProgressData = new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks run while the
            // check-in runs.
            mTimer = new Timer();
            mTimer.Interval = 1000;
            mTimer.Elapsed += Timer_Tick;
            mTimer.Start();
        }

        internal void Stop()
        {
            Timer timer = mTimer;
            if (timer == null)
                return;

            mTimer = null;
            timer.Stop();
            timer.Elapsed -= Timer_Tick;
        }

        void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            mCheckin.UpdateCurrentUploadBlock();

            string progressString = GetProgressString(mCheckin.Progress);

            if (string.IsNullOrEmpty(progressString))
                return;

            if (mbIsOutputRedirected && progressString == mLastPrinted)
                return;

            mLastPrinted = progressString;
            mNotifier.NotifyRawMessage(progressString, "STAGE", progressString);
        }

        string GetProgressString(CheckinProgress progress)
        {
            string status = mCheckin.IsShelve ?
                progress.GetStatusStringForShelve() :
                progress.GetStatusStringForCheckin();

            if (progress.Status != CheckinProgress.CheckinStatus.Uploading)
                return status;

            string currentFile = mRender.GetCurrentFileInfo(
                progress.CurrentCheckinBlock, mWkPath);

            string upload = mRender.GetUploadSize(
                progress.UploadedSize, progress.SizeToUpload, mProgressData);

            return Join(Join(status, upload), currentFile);
        }

        static string Join(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
                return second;

            if (string.IsNullOrEmpty(second))
                return first;

            return first + " - " + second;
        }

        CheckinUploadProgressRender mRender;
        PartialCheckinCmdImpl mCheckin;
        ICmdNotifier mNotifier;
        bool mbIsOutputRedirected;
        string mWkPath;
        BuildProgressSpeedAndRemainingTime.ProgressData mProgressData;
        string mLastPrinted;
        volatile Timer mTimer;
    }
}
