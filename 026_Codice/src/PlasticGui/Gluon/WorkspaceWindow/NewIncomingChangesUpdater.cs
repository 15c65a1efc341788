/*
 * Runs the incoming-changes check for one workspace once on construction and then on a timer, and
 * implements the pause hook that the check calls on failure. Update skips a run while a failure is
 * recent, and while another run holds the IsRunningToken. The token is released either by the
 * check's completion or by the catch block. Start and Stop create and discard the timer, and
 * Dispose simply stops it.
 */
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public class NewIncomingChangesUpdater : 
        CheckIncomingChanges.IDisableAutoUpdateIfExceptionHappens
    {
        public NewIncomingChangesUpdater(
            WorkspaceInfo wkInfo,
            IPlasticTimerBuilder timerBuilder,
            CheckIncomingChanges.IUpdateIncomingChanges updateIncomingChanges,
            CheckIncomingChanges.IAutoRefreshIncomingChangesView autoRefreshIncomingChangesView,
            CheckIncomingChanges.ICalculateIncomingChanges calculateIncomingChanges)
        {
            mWkInfo = wkInfo;
            mTimerBuilder = timerBuilder;
            mUpdateIncomingChanges = updateIncomingChanges;
            mAutoRefreshIncomingChangesView = autoRefreshIncomingChangesView;
            mCalculateIncomingChanges = calculateIncomingChanges;

            // The notification starts hidden, and a first check runs at once, before Start is ever
            // called.
            mUpdateIncomingChanges.Hide();
            UpdateNow();
        }

        public void Start()
        {
            // Start does nothing while a timer exists, so repeated calls do not create a second
            // timer.
            if (mTimer != null)
                return;

            // The timer interval reuses the pause constant: 60 * 1000 = 60000 milliseconds.
            mTimer = mTimerBuilder.Get(
                false, MAX_SECONDS_TO_DISABLE_BY_EXCEPTION * 1000, UpdateNow);
            mTimer.Start();
        }

        public void Stop()
        {
            if (mTimer == null)
                return;

            mTimer.Stop();
            mTimer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        public void Update(DateTime now)
        {
            // If Disable ran 30 seconds ago, 30 < 60 and this run is skipped. At 60 seconds the
            // strict comparison lets it run.
            if (IsDisabledBecauseExceptionHappened(now, mLastExceptionDateTime))
            {
                mLog.WarnFormat(
                    "NewIncomingChangesUpdater returning because an exception happened in the last {0} seconds",
                    MAX_SECONDS_TO_DISABLE_BY_EXCEPTION);
                return;
            }

            if (!mIsRunningToken.TrySetRunning())
            {
                mLog.Warn("NewIncomingChangesUpdater returning because there is already another running incoming changes operation");
                return;
            }

            try
            {
                CheckIncomingChanges.ForWorkspace(
                    mWkInfo,
                    mCalculateIncomingChanges,
                    mUpdateIncomingChanges,
                    mAutoRefreshIncomingChangesView,
                    this,
                    mIsRunningToken);
            }
            catch (Exception ex)
            {
                // Releases the token when ForWorkspace throws before its completion can, so later
                // runs are not blocked forever.
                mIsRunningToken.SetCompleted();

                mLog.ErrorFormat("Error checking new incoming changes for workspace '{0}': {1} ",
                    mWkInfo.Name, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }
        }

        void UpdateNow()
        {
            Update(DateTime.Now);
        }

        void CheckIncomingChanges.IDisableAutoUpdateIfExceptionHappens.Disable()
        {
            // Uses the same DateTime.Now clock as UpdateNow, which the pause check compares
            // against.
            mLastExceptionDateTime = DateTime.Now;
        }

        static bool IsDisabledBecauseExceptionHappened(DateTime now, DateTime lastExceptionDateTime)
        {
            return (now - lastExceptionDateTime).TotalSeconds < MAX_SECONDS_TO_DISABLE_BY_EXCEPTION;
        }

        readonly CheckIncomingChanges.IAutoRefreshIncomingChangesView mAutoRefreshIncomingChangesView;
        readonly CheckIncomingChanges.IUpdateIncomingChanges mUpdateIncomingChanges;
        readonly CheckIncomingChanges.ICalculateIncomingChanges mCalculateIncomingChanges;
        readonly IPlasticTimerBuilder mTimerBuilder;
        readonly WorkspaceInfo mWkInfo;

        readonly CheckIncomingChanges.IsRunningToken mIsRunningToken =
            new CheckIncomingChanges.IsRunningToken();

        IPlasticTimer mTimer;
        /// <summary>
        /// MinValue makes the first elapsed time huge, so no pause applies until Disable has run.
        /// </summary>
        DateTime mLastExceptionDateTime = DateTime.MinValue;

        const int MAX_SECONDS_TO_DISABLE_BY_EXCEPTION = 60;

        static ILog mLog = LogManager.GetLogger("NewIncomingChangesUpdater");
    }
}
