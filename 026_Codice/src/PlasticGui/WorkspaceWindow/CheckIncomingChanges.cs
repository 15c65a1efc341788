/*
 * Decides whether the workspace has incoming changes on its working branch and tells the UI which
 * message to show. ForWorkspace runs the server queries in a ThreadWaiter work delegate, keeping
 * results in captured locals, and a second delegate then marks the ExecutionStatus completed and
 * calls IUpdateIncomingChanges to show or hide a message. The calculations sit behind
 * ICalculateIncomingChanges, whose CalculateIncomingChanges implementation checks overlapped
 * items, stored file conflicts and a changeset query. ForWorkspace only calls SetAsCompleted, so
 * claiming the status with TrySetRunning is left to the caller.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow
{
    public static class CheckIncomingChanges
    {
        /// <summary>
        /// Show's last parameter is the nested Action enum below, not a delegate, because this file
        /// does not import System.
        /// </summary>
        public interface IUpdateIncomingChanges
        {
            void Show(string infoText, string actionText,
                string tooltipText, Severity severity, Action action);

            void Hide();
        }

        public interface IAutoRefreshIncomingChangesView
        {
            void IfVisible();
        }

        public interface ICalculateIncomingChanges
        {
            bool AreNewChangesAvailable(
                WorkspaceInfo wkInfo,
                BranchInfo workingBranchInfo);

            int GetChangesetsCount(
                RepositoryInfo repInfo,
                BranchInfo workingBranchInfo,
                ChangesetInfo loadedChangeset);

            bool AreConflictsInvolved(
                WorkspaceInfo wkInfo,
                RepositoryInfo repInfo,
                BranchInfo workingBranchInfo);
        }

        public class CalculateIncomingChanges : ICalculateIncomingChanges
        {
            bool ICalculateIncomingChanges.AreNewChangesAvailable(
                WorkspaceInfo wkInfo,
                BranchInfo workingBranchInfo)
            {
                // Overlapped items alone count as new changes; otherwise stored file conflicts for
                // the workspace do.
                if (OverlappedCalculator.HasOverlappedItems(
                    wkInfo, workingBranchInfo))
                    return true;

                return StoreIncomingChanges.FileConflicts.HasConflicts(wkInfo);
            }

            /// <summary>
            /// Counts changesets on the working branch dated between the loaded changeset and the
            /// branch head, using round-trip ("O") timestamps. When the loaded changeset is on that
            /// same branch the query also matches it, so one is subtracted: loaded 10, head 13,
            /// with 11 and 12 between, match four rows and give 3.
            /// </summary>
            int ICalculateIncomingChanges.GetChangesetsCount(
                RepositoryInfo repInfo,
                BranchInfo workingBranchInfo,
                ChangesetInfo loadedChangeset)
            {
                ChangesetInfo workingChangesetInfo =
                    Plastic.API.GetChangesetInfoFromId(
                        repInfo, workingBranchInfo.Changeset);

                string query = string.Format(
                    "find changesets where branch = {0} " +
                    "and date between '{1}' and '{2}'",
                    workingBranchInfo.BranchId,
                    loadedChangeset.LocalTimeStamp.ToString("O"),
                    workingChangesetInfo.LocalTimeStamp.ToString("O"));

                int count = Plastic.API.FindQuery(repInfo, query).Result[0].Count;

                if (loadedChangeset.BranchId == workingChangesetInfo.BranchId)
                    return count - 1;

                return count;
            }

            bool ICalculateIncomingChanges.AreConflictsInvolved(
                WorkspaceInfo wkInfo,
                RepositoryInfo repInfo,
                BranchInfo workingBranchInfo)
            {
                // Stored conflicts answer yes without a server call; otherwise the server is asked
                // whether the incoming merge from the working branch head has file conflicts,
                // using the workspace root mount and its changes tree.
                if (StoreIncomingChanges.FileConflicts.HasConflicts(wkInfo))
                    return true;

                MountPointWithPath mount =
                    MountPointWithPath.BuildWorkspaceRootMountPoint(repInfo);

                var treeNode = CmConnection.Get().GetWorkspaceTreeHandler().
                    GetChangesTree(wkInfo);

                MergeSource incomingMergeSource =
                    Merge.MergeSourceBuilder.BuildIncomingMergeSourceFromHeadChangesetId(
                        wkInfo, repInfo, mount, workingBranchInfo.Changeset);

                return FindMerge.HasIncomingMergeFileConflictsInServer(
                    wkInfo, incomingMergeSource, mount.Mount, treeNode,
                    BuildMerge.ProgressForIncomingChanges(wkInfo),
                    CmConnection.Get().GetOperationsHandler(),
                    CmConnection.Get().GetWorkspaceTreeHandler());
            }
        }

        public interface IDisableAutoUpdateIfExceptionHappens
        {
            void Disable();
        }

        public enum Severity
        {
            Info,
            Warning
        }

        public enum Action
        {
            ShowIncomingChanges,
            Update
        }

        /// <summary>
        /// Tracks one check's run state and its duration in Environment.TickCount milliseconds. It
        /// starts out completed with zero duration, TrySetRunning refuses while a run is active,
        /// and SetAsCompleted records the end tick.
        /// </summary>
        public class ExecutionStatus
        {
            public bool IsRunning
            {
                get { return mIsRunning; }
            }

            public ExecutionStatus()
            {
                mIsCompleted = true;
                mStartTicks = mEndTicks = System.Environment.TickCount;
            }

            public bool TrySetRunning()
            {
                if (mIsRunning)
                    return false;

                mIsRunning = true;
                mIsCompleted = false;
                mStartTicks = mEndTicks = System.Environment.TickCount;

                return true;
            }

            internal void SetAsCompleted()
            {
                mIsRunning = false;
                mIsCompleted = true;
                mEndTicks = System.Environment.TickCount;
            }

            /// <summary>
            /// Returns -1 while a run is in progress; otherwise end minus start, e.g. start 5000
            /// and end 5350 give 350.
            /// </summary>
            internal int GetTotalTicksToComplete()
            {
                if(mIsCompleted)
                    return mEndTicks - mStartTicks;

                return -1;
            }

            internal int GetEndTicks()
            {
                return mEndTicks;
            }

            int mStartTicks;
            int mEndTicks;
            bool mIsCompleted;
            bool mIsRunning;
        }

        /// <summary>
        /// Only flags, counts and infos cross from the work delegate to the completion delegate.
        /// The completion delegate also runs when the work delegate threw, and then auto-update is
        /// disabled and the message hidden.
        /// </summary>
        public static void ForWorkspace(
            WorkspaceInfo wkInfo,
            ExecutionStatus executionStatus,
            ICalculateIncomingChanges calculateIncomingChanges,
            IUpdateIncomingChanges updateIncomingChanges,
            IAutoRefreshIncomingChangesView autoRefreshIncomingChangesView,
            IDisableAutoUpdateIfExceptionHappens disableAutoUpdateIfExceptionHappens)
        {
            bool isWorkspaceChangesetDeleted = false;
            bool areNewChangesAvailable = false;
            int changesetsCount = 0;
            bool areConflictsInvolved = false;
            long loadedChangeset = -1;

            RepositoryInfo repInfo = null;
            BranchInfo workingBranchInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Dynamic workspaces get up to 30 seconds to be mounted before their data is
                    // read.
                    if (wkInfo.IsDynamic)
                    {
                        CmConnection.Get().GetWorkspaceHandler().
                            WaitUntilDynamicWorkspaceIsMounted(
                                wkInfo, System.TimeSpan.FromSeconds(30));
                    }

                    workingBranchInfo = Plastic.API.GetCheckoutBranch(wkInfo);

                    // With no checked-out branch the only question left is whether the working
                    // changeset was deleted; the other results keep their defaults.
                    if (workingBranchInfo == null)
                    {
                        isWorkspaceChangesetDeleted =
                            Plastic.API.IsWorkingChangesetDeleted(wkInfo);

                        return;
                    }

                    repInfo = Plastic.API.GetRootRepositoryInfo(
                        wkInfo.ClientPath);

                    // With no repository every flag stays false, so the completion delegate hides
                    // the message.
                    if (repInfo == null)
                        return;

                    ChangesetInfo loadedChangesetInfo =
                        Plastic.API.GetChangesetInfoFromId(
                            repInfo, Plastic.API.GetLoadedChangeset(wkInfo));

                    // A loaded changeset that no longer exists counts as deleted, which leads to
                    // the Update warning.
                    isWorkspaceChangesetDeleted = loadedChangesetInfo == null;

                    if (isWorkspaceChangesetDeleted)
                        return;

                    areNewChangesAvailable = calculateIncomingChanges.
                        AreNewChangesAvailable(wkInfo, workingBranchInfo);

                    // Without new changes the count is never queried and stays 0, which also hides
                    // the message.
                    if (!areNewChangesAvailable)
                        return;

                    changesetsCount = calculateIncomingChanges.
                        GetChangesetsCount(repInfo, workingBranchInfo,
                        loadedChangesetInfo);

                    areConflictsInvolved = calculateIncomingChanges.
                        AreConflictsInvolved(wkInfo, repInfo, workingBranchInfo);

                    // Set last, so it stays -1 unless every query succeeded; GetAction and
                    // GetActionText treat a loaded changeset id of 0 as needing Update rather than
                    // View.
                    loadedChangeset = loadedChangesetInfo.ChangesetId;
                },
                delegate
                {
                    // Marked completed first, so a failed or early-returning check never leaves
                    // the status running.
                    executionStatus.SetAsCompleted();

                    if (waiter.Exception != null)
                    {
                        disableAutoUpdateIfExceptionHappens.Disable();
                        updateIncomingChanges.Hide();
                        return;
                    }

                    // The view refresh, when a view was given, happens for every outcome except a
                    // failure.
                    if (autoRefreshIncomingChangesView != null)
                        autoRefreshIncomingChangesView.IfVisible();

                    if (isWorkspaceChangesetDeleted)
                    {
                        updateIncomingChanges.Show(
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.WorkingChangesetMissing),
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.UpdateButton),
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.
                                    IncomingChangesWorkingChangesetMissingTooltip),
                            Severity.Warning,
                            Action.Update);
                        return;
                    }

                    // Hidden when the repository or branch is missing or when neither new changes
                    // nor changesets were found.
                    if (!AreThereIncomingChanges(
                            repInfo, workingBranchInfo, areNewChangesAvailable,
                            changesetsCount))
                    {
                        updateIncomingChanges.Hide();
                        return;
                    }

                    updateIncomingChanges.Show(
                        GetInfoText(changesetsCount, areConflictsInvolved),
                        GetActionText(loadedChangeset),
                        GetTooltipText(areConflictsInvolved),
                        GetSeverity(areConflictsInvolved),
                        GetAction(loadedChangeset));
                });
        }

        /// <summary>
        /// Example: areNewChangesAvailable false with 2 changesets would still count, though
        /// ForWorkspace only queries the count when the flag is true.
        /// </summary>
        static bool AreThereIncomingChanges(
            RepositoryInfo repInfo,
            BranchInfo workingBranchInfo,
            bool areNewChangesAvailable,
            int changesetCount)
        {
            if (repInfo == null || workingBranchInfo == null)
                return false;

            return areNewChangesAvailable || changesetCount > 0;
        }

        static Severity GetSeverity(bool areConflictsInvolved)
        {
            return areConflictsInvolved ? Severity.Warning : Severity.Info;
        }

        static Action GetAction(long loadedChangeset)
        {
            return loadedChangeset == 0 ?
                Action.Update : Action.ShowIncomingChanges;
        }

        /// <summary>
        /// A count of 1 picks the singular text; any other count, including 0 after the subtraction
        /// in GetChangesetsCount, picks the plural text with the number.
        /// </summary>
        static string GetInfoText(
            int changesetsCount, bool areConflictsInvolved)
        {
            if (areConflictsInvolved)
                return GetConflictsText(changesetsCount);

            return GetNoConflictsText(changesetsCount);
        }

        static string GetConflictsText(int changesetsCount)
        {
            return changesetsCount == 1 ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesConflictsSingular) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesConflictsPlural,
                    changesetsCount);
        }

        static string GetNoConflictsText(int changesetsCount)
        {
            return changesetsCount == 1 ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesAvailableSingular) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingChangesAvailablePlural,
                    changesetsCount);
        }

        static string GetActionText(long loadedChangeset)
        {
            return loadedChangeset == 0 ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdateButton) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ViewButton);
        }

        static string GetTooltipText(bool areConflictsInvolved)
        {
            PlasticLocalization.Name name = areConflictsInvolved ?
                PlasticLocalization.Name.IncomingChangesConflictsTooltip :
                PlasticLocalization.Name.IncomingChangesNoConflictsTooltip;
            return PlasticLocalization.GetString(name);
        }
    }
}
