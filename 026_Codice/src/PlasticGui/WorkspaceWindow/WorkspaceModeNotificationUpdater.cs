/*
 * Shows a notification when the workspace's mode does not match the UI that built the updater. The
 * Plastic build expects a workspace that is not partial, and the Gluon build expects a partial
 * one. A timer built with the 5000 value calls Update, and Start, SetWorkspace and the interface's
 * Update each also call it at once. If IsGluonWorkspace throws, the workspace is treated as not
 * partial.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow
{
    public class WorkspaceModeNotificationUpdater : IWorkspaceModeNotificationUpdater
    {
        public static WorkspaceModeNotificationUpdater BuildForPlastic(
            WorkspaceInfo wkInfo, IWorkspaceModeNotificationPanel workspaceModeNotificationPanel,
            IPlasticTimerBuilder timerBuilder)
        {
            return new WorkspaceModeNotificationUpdater(
                wkInfo, workspaceModeNotificationPanel, timerBuilder,
                isGameUI: false);
        }

        public static WorkspaceModeNotificationUpdater BuildForGluon(
            WorkspaceInfo wkInfo, IWorkspaceModeNotificationPanel workspaceModeNotificationPanel,
            IPlasticTimerBuilder timerBuilder)
        {
            return new WorkspaceModeNotificationUpdater(
                wkInfo, workspaceModeNotificationPanel, timerBuilder,
                isGameUI: true);
        }

        WorkspaceModeNotificationUpdater(
            WorkspaceInfo wkInfo, IWorkspaceModeNotificationPanel workspaceModeNotificationPanel,
            IPlasticTimerBuilder timerBuilder, bool isGameUI)
        {
            mWkInfo = wkInfo;
            mWorkspaceModeNotificationPanel = workspaceModeNotificationPanel;
            mTimerBuilder = timerBuilder;
            mIsGameUI = isGameUI;
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            Update();
        }

        public void Start()
        {
            if (mTimer != null)
                return;

            // Start does nothing when a timer already exists, and Dispose clears the timer so
            // Start can run again.
            mTimer = mTimerBuilder.Get(false, TIMEOUT, Update);
            mTimer.Start();
            Update();
        }

        public void Dispose()
        {
            if (mTimer == null)
                return;

            mTimer.Stop();
            mTimer = null;
        }

        void Update()
        {
            // With no workspace the panel is left as it is.
            if (mWkInfo == null)
                return;

            // A Plastic UI (false) on a partial workspace shows the notice, as does a Gluon UI
            // (true) on a full workspace; matching pairs hide it.
            if (IsCurrentWorkspacePartial() != mIsGameUI)
            {
                mWorkspaceModeNotificationPanel.ShowNotification();
                return;
            }

            mWorkspaceModeNotificationPanel.HideNotification();
        }

        bool IsCurrentWorkspacePartial()
        {
            try
            {
                return Plastic.API.IsGluonWorkspace(mWkInfo);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("IsCurrentWorkspacePartial failed: {0}", ex.Message);
                mLog.DebugFormat("StackTrace:{0}{1}", System.Environment.NewLine, ex.StackTrace);
            }

            // On failure the workspace counts as full, so a Gluon UI shows the notification and a
            // Plastic UI hides it.
            return false;
        }

        void IWorkspaceModeNotificationUpdater.Update()
        {
            Update();
        }

        const int TIMEOUT = 5000;

        WorkspaceInfo mWkInfo;
        IPlasticTimer mTimer;
        bool mIsGameUI;

        readonly IWorkspaceModeNotificationPanel mWorkspaceModeNotificationPanel;
        readonly IPlasticTimerBuilder mTimerBuilder;

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceModeNotificationUpdater");

        public interface IWorkspaceModeNotificationPanel
        {
            void ShowNotification();
            void HideNotification();
        }
    }
}
