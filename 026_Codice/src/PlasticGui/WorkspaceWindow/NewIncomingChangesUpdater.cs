/*
 * Checks a workspace for new incoming changes and hands the work to
 * CheckIncomingChanges.ForWorkspace with the calculate, update and auto-refresh collaborators. A
 * timer from the builder drives AutoUpdate, while SetWorkspace hides the current notice and checks
 * at once. Update skips temporary workspaces, a single run suppressed by DisableOnce, the 60
 * seconds after ForWorkspace reports an exception through Disable, and any run that overlaps one
 * in progress, guarded by the shared ExecutionStatus. SetWorkspace must be called before the timer
 * fires, because Update dereferences the workspace.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow
{
    public class NewIncomingChangesUpdater :
        INewIncomingChangesUpdater,
        CheckIncomingChanges.IDisableAutoUpdateIfExceptionHappens
    {
        /// <summary>
        /// This one constant sets both the back-off window after an exception and, multiplied to
        /// milliseconds, the value given to the timer.
        /// </summary>
        const int MAX_SECONDS_TO_DISABLE_BY_EXCEPTION = 60;

        public bool IsRunning
        {
            get { return mCurrentExecutionStatus.IsRunning; }
        }

        public NewIncomingChangesUpdater(
            IPlasticTimerBuilder timerBuilder,
            CheckIncomingChanges.ICalculateIncomingChanges calculateIncomingChanges,
            CheckIncomingChanges.IUpdateIncomingChanges updateIncomingChanges)
        {
            mTimerBuilder = timerBuilder;
            mCalculateIncomingChanges = calculateIncomingChanges;
            mUpdateIncomingChanges = updateIncomingChanges;
        }

        public CheckIncomingChanges.ExecutionStatus GetCurrentExecutionStatusForTesting()
        {
            return mCurrentExecutionStatus;
        }

        public void SetAutoRefreshIncomingChangesView(
            CheckIncomingChanges.IAutoRefreshIncomingChangesView autoRefreshIncomingChangesView)
        {
            mAutoRefreshIncomingChangesView = autoRefreshIncomingChangesView;
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            // The notice is hidden before checking so that a result from the previously selected
            // workspace is not left visible.
            mUpdateIncomingChanges.Hide();
            UpdateNow();
        }

        public void Start()
        {
            // Start does nothing when a timer already exists. Stop clears the timer, so Start can
            // create a new one afterwards.
            if (mTimer != null)
                return;

            mTimer = mTimerBuilder.Get(
                false,
                MAX_SECONDS_TO_DISABLE_BY_EXCEPTION * 1000,
                AutoUpdate);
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

        public void DisableOnce()
        {
            // Only the next Update is skipped, whether it comes from the timer or from
            // SetWorkspace; the flag then resets.
            mIsDisabledOnce = true;
        }

        public void AutoUpdate()
        {
            // The timer path can only run after at least one check has completed, and SetWorkspace
            // provides the first one.
            if (!IsAutoUpdateAllowed(mCurrentExecutionStatus))
                return;

            UpdateNow();
        }

        public void Update(System.DateTime now)
        {
            if (mWkInfo.IsTemporary)
                return;

            if (mIsDisabledOnce)
            {
                mIsDisabledOnce = false;
                return;
            }

            // mLastExceptionDateTime starts at MinValue, so no back-off applies until Disable has
            // been called.
            if (IsDisabledBecauseExceptionHappened(now, mLastExceptionDateTime))
            {
                mLog.WarnFormat(
                    "NewIncomingChangesUpdater returning because an " +
                    "exception happened in the last {0} seconds",
                    MAX_SECONDS_TO_DISABLE_BY_EXCEPTION);
                return;
            }

            // If another check already holds the shared status, this call returns at once instead
            // of waiting for it.
            if (!mCurrentExecutionStatus.TrySetRunning())
            {
                mLog.Warn("NewIncomingChangesUpdater returning because there is " +
                    "already another running incoming changes operation");
                return;
            }

            try
            {
                CheckIncomingChanges.ForWorkspace(
                    mWkInfo,
                    mCurrentExecutionStatus,
                    mCalculateIncomingChanges,
                    mUpdateIncomingChanges,
                    mAutoRefreshIncomingChangesView,
                    this);
            }
            catch (System.Exception ex)
            {
                // Marking the status completed here keeps a thrown check from leaving it set to
                // running, which would block every later TrySetRunning.
                mCurrentExecutionStatus.SetAsCompleted();
                mLog.ErrorFormat(
                    "Error checking new incoming changes for workspace '{0}': {1} ",
                    mWkInfo.Name, ex.Message);
                mLog.DebugFormat(
                    "Stack trace:{0}{1}",
                    System.Environment.NewLine, ex.StackTrace);
            }
        }

        void UpdateNow()
        {
            Update(System.DateTime.Now);
        }

        /// <summary>
        /// ForWorkspace receives this object and calls Disable, which stamps the current time and
        /// starts the 60-second back-off.
        /// </summary>
        void CheckIncomingChanges.IDisableAutoUpdateIfExceptionHappens.Disable()
        {
            mLastExceptionDateTime = System.DateTime.Now;
        }

        static bool IsDisabledBecauseExceptionHappened(
            System.DateTime now,
            System.DateTime lastExceptionDateTime)
        {
            // For example, an exception at 10:00:00 blocks an update at 10:00:59 (59 < 60) but
            // allows one at 10:01:00.
            return (now - lastExceptionDateTime).TotalSeconds < MAX_SECONDS_TO_DISABLE_BY_EXCEPTION;
        }

        static bool IsAutoUpdateAllowed(CheckIncomingChanges.ExecutionStatus status)
        {
            int totalTicks = status.GetTotalTicksToComplete();

            if (totalTicks == -1)
                return false; // not yet completed

            // The elapsed time is in TickCount milliseconds, compared with the last run's duration
            // as reported by the status.
            var msElapsedSinceLastCompletion =
                System.Environment.TickCount - status.GetEndTicks();

            if (msElapsedSinceLastCompletion < 1000)
                return false; // less than 1 second

            // A run that took 3000 blocks further runs until more than 6000 have passed since it
            // ended, so 5000 is too soon and 7000 is allowed.
            return msElapsedSinceLastCompletion > 2 * totalTicks;
        }

        bool mIsDisabledOnce = false;
        System.DateTime mLastExceptionDateTime = System.DateTime.MinValue;

        WorkspaceInfo mWkInfo;
        IPlasticTimer mTimer;

        CheckIncomingChanges.IAutoRefreshIncomingChangesView mAutoRefreshIncomingChangesView;

        /// <summary>
        /// This single status object is shared with ForWorkspace. It keeps checks from overlapping
        /// and supplies the timings AutoUpdate relies on.
        /// </summary>
        readonly CheckIncomingChanges.ExecutionStatus mCurrentExecutionStatus =
            new CheckIncomingChanges.ExecutionStatus();
        readonly CheckIncomingChanges.IUpdateIncomingChanges mUpdateIncomingChanges;
        readonly CheckIncomingChanges.ICalculateIncomingChanges mCalculateIncomingChanges;
        readonly IPlasticTimerBuilder mTimerBuilder;

        static ILog mLog = LogManager.GetLogger("NewIncomingChangesUpdater");
    }
}
