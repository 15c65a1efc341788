/*
 * Loads an item's history in the background and hands the result to a view. RefreshForItem records
 * the current selection, fetches the history, the loaded revision id, the working branch, the
 * branches the revisions touch and each branch's head changeset, then pushes all of it to the view
 * and restores the selection. The cancel token is checked after each fetch, and again before the
 * view is updated, so a cancelled refresh leaves the view unchanged. A flag blocks a second
 * refresh while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryViewLogic
    {
        /// <summary>
        /// Lets the logic read and restore the selection and push fresh data without depending on a
        /// concrete view.
        /// </summary>
        public interface IHistoryView
        {
            List<RepObjectInfo> GetSelectedRevisions();
            void UpdateData(
                Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets,
                BranchInfo workingBranch,
                HistoryRevisionList list,
                long loadedRevisionId);
            void SelectRevisions(List<RepObjectInfo> revisionsToSelect);
        }

        public HistoryViewLogic(
            WorkspaceInfo wkInfo,
            IHistoryView historyView,
            IProgressControls progressControls)
        {
            mWkInfo = wkInfo;
            mHistoryView = historyView;
            mProgressControls = progressControls;
        }

        public void RefreshForItem(RepositorySpec repSpec, long itemId, CancelToken cancelToken)
        {
            // A call made while a refresh is running is dropped, not queued.
            if (mIsRefreshing)
                return;

            mIsRefreshing = true;

            // Taken before reloading so the same revisions can be selected again once the new list
            // is shown.
            List<RepObjectInfo> revisionsToSelect = mHistoryView.GetSelectedRevisions();
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingHistory));

            List<RepObjectInfo> revisions = null;
            long loadedRevisionId = -1;
            BranchInfo workingBranch = null;
            Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(100);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // These locals are filled on the worker and read in the after-operation
                    // delegate, which runs once the worker has finished.
                    revisions = Plastic.API.GetHistory(repSpec, itemId);
                    if (cancelToken.IsCancelled()) return;

                    loadedRevisionId = Plastic.API.GetLoadedRevisionId(
                        mWkInfo, repSpec, itemId);
                    if (cancelToken.IsCancelled()) return;

                    workingBranch = Plastic.API.GetWorkingBranch(mWkInfo);
                    if (cancelToken.IsCancelled()) return;

                    List<BranchInfo> branches = LoadBranchesAndUsersCache(repSpec, revisions);
                    if (cancelToken.IsCancelled()) return;

                    List<ChangesetInfo> lastChangesets = GetLastChangesetsFromBranches(
                        repSpec,
                        branches);
                    if (cancelToken.IsCancelled()) return;

                    branchesAndChangesets = BuildBranchesAndChangesetsDictionary(
                        branches, lastChangesets);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // A refresh cancelled at any step returns here, but the finally block
                        // still hides progress and clears the flag.
                        if (cancelToken.IsCancelled()) return;

                        if (waiter.Exception != null)
                        {
                            // On a failure the view keeps its previous data.
                            HandleException(waiter.Exception);
                            return;
                        }

                        mHistoryView.UpdateData(
                            branchesAndChangesets,
                            workingBranch,
                            new HistoryRevisionList(mWkInfo.ClientPath, repSpec, revisions),
                            loadedRevisionId);

                        mHistoryView.SelectRevisions(revisionsToSelect);
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                        mIsRefreshing = false;
                    }
                });
        }

        /// <summary>
        /// Pairs each branch with the changeset whose id equals the branch's Changeset field; if
        /// none was returned, List.Find gives null for that branch. A branch that appears twice
        /// overwrites its own entry instead of throwing.
        /// </summary>
        Dictionary<BranchInfo, ChangesetInfo> BuildBranchesAndChangesetsDictionary(
            List<BranchInfo> branches,
            List<ChangesetInfo> changesets)
        {
            Dictionary<BranchInfo, ChangesetInfo> result =
                new Dictionary<BranchInfo, ChangesetInfo>();

            foreach (BranchInfo branchInfo in branches)
            {
                result[branchInfo] =
                    changesets.Find(changeset => changeset.ChangesetId == branchInfo.Changeset);
            }

            return result;
        }

        /// <summary>
        /// One request fetches the changesets for all branches at once.
        /// </summary>
        List<ChangesetInfo> GetLastChangesetsFromBranches(
            RepositorySpec repSpec,
            List<BranchInfo> branches)
        {
            List<long> branchesChangesetId = branches
                .Select(branch => branch.Changeset).ToList();

            return Plastic.API.GetChangesetInfos(repSpec, branchesChangesetId);
        }

        /// <summary>
        /// Queues every branch referenced by the revisions, loads them in one batch and returns
        /// them from the cache; the queueing must come before LoadQueuedBranches for the branches
        /// to be loaded. A move contributes both its source and destination directory branches, a
        /// removal its directory branch.
        /// </summary>
        List<BranchInfo> LoadBranchesAndUsersCache(
            RepositorySpec repSpec,
            List<RepObjectInfo> revisions)
        {
            List<long> branchesToRetrieve = new List<long>();

            foreach (RepObjectInfo revision in revisions)
            {
                if (revision is HistoryRevision)
                {
                    HistoryRevision historyRev = (HistoryRevision)revision;
                    BranchInfoCache.QueueBranchToLoad(repSpec, historyRev.BranchId);
                    branchesToRetrieve.Add(historyRev.BranchId);
                }

                if (revision is RemovedRealizationInfo)
                {
                    RemovedRealizationInfo removeReal = (RemovedRealizationInfo)revision;
                    branchesToRetrieve.Add(removeReal.DirRev.BranchId);
                    BranchInfoCache.QueueBranchToLoad(repSpec, removeReal.DirRev.BranchId);
                }

                if (revision is MoveRealizationInfo)
                {
                    MoveRealizationInfo moveReal = (MoveRealizationInfo)revision;
                    branchesToRetrieve.Add(moveReal.SrcDirRev.BranchId);
                    branchesToRetrieve.Add(moveReal.DstDirRev.BranchId);
                    BranchInfoCache.QueueBranchToLoad(repSpec, moveReal.SrcDirRev.BranchId);
                    BranchInfoCache.QueueBranchToLoad(repSpec, moveReal.DstDirRev.BranchId);
                }

                // The return value is discarded; the call is made for each revision's owner only
                // for its side effect.
                UserInfo.Get().GetNameFromSeidOnServer(repSpec.Server, revision.Owner);
            }

            BranchInfoCache.LoadQueuedBranches();
            // Distinct removes repeated branch ids, since many revisions usually share a branch.
            return BranchInfoCache.GetCachedBranches(repSpec, branchesToRetrieve.Distinct().ToList());
        }

        static void HandleException(Exception e)
        {
            // A missing item is only logged, not shown to the user; every other error is
            // displayed.
            if (e is CmException && ((CmException)e).KeyMessage == "ITEM_NOT_FOUND")
            {
                ExceptionsHandler.LogException(
                   "HistoryViewLogic", e);
                return;
            }

            ExceptionsHandler.DisplayException(e);
        }

        bool mIsRefreshing = false;
        readonly IProgressControls mProgressControls;
        readonly IHistoryView mHistoryView;
        readonly WorkspaceInfo mWkInfo;
    }
}
