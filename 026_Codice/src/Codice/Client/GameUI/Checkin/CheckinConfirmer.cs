/*
 * Confirms one checkin tree against its server and then brings the workspace in line with the
 * result. A server transaction always wraps the checkin; a workspace transaction is added only
 * when the tree is not a shelve. After a successful server call, reused directories under nested
 * mounts are written first, and then a result finder is built from the returned tree. That finder
 * drives the workspace result update, the on-disk permissions and the list of fully checked
 * directories. Outcomes are reported back through the tree's `bIsCommited`, `CreatedChangesetId`
 * and `AfterCiTriggerError` fields rather than by a return value.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Common.Xlinks;
using Codice.Client.GameUI.Checkin.Confirm;
using Codice.LogWrapper;
using Codice.Utils;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.CM.WorkspaceServer.Tree.GameUI.Checkin;

namespace Codice.Client.GameUI.Checkin
{
    internal class CheckinConfirmer
    {
        internal CheckinConfirmer(
            WorkspaceInfo wkInfo,
            CheckinChangesFinder ciChangesFinder,
            bool bKeepLocked)
        {
            mWkInfo = wkInfo;
            mbKeepLocked = bKeepLocked;
            mCiChangesFinder = ciChangesFinder;
            // The updater is created once with the keep-locked flag and shared by every
            // confirmation, including the reused-directory updates.
            mWkUpdater = new ResultUpdater(wkInfo, ciChangesFinder, mbKeepLocked);
        }

        internal void ConfirmCheckin(
            CheckinTree ciTree,
            AddedDirsLoadedFromHead reusedDirs,
            string comment)
        {
            // All server calls, transactions and the trigger below go through this dedicated
            // server, not through the repository's server string directly.
            string dedicatedServer = CmConnection.Get().GetDedicatedServer(ciTree.RepInfo.Server);

            // A shelve (a tree with no branch) changes nothing in the workspace. For that case no
            // workspace transaction is opened, and every later commit and rollback of it is
            // guarded by the same check.
            if (!ciTree.IsShelve)
                TransactionManager.Get().CreateWorkspaceTransaction(
                    mWkInfo, LockingOperationType.Checkin);

            Guid srvTrId;
            CheckInResult ciResult;
            List<TreeChangedNode> addedNodes;
            IResultFinder finder;

            try
            {
                // The transaction id is kept so that the after-checkin trigger can be run for this
                // same transaction once everything is committed.
                srvTrId = TransactionManager.Get().CreateServerTransaction();
                try
                {
                    ciResult = ConfirmCheckinOnServer(
                        dedicatedServer, ciTree, comment);

                    // A null result rolls back both transactions and ends the call without
                    // committing. ciTree.bIsCommited stays false.
                    if (ciResult == null)
                    {
                        TransactionManager.Get().RollbackServerTransaction(dedicatedServer);
                        if (!ciTree.IsShelve)
                            TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);
                        return;
                    }

                    // A shelve only needs its xlink pointed at the new changeset and the server
                    // transaction committed. It returns before any workspace update, and before
                    // `addedNodes` and `finder` would be needed.
                    if (ciTree.IsShelve)
                    {
                        if (ciTree.XlinkNode != null)
                        {
                            UpdateXlinkTargetCset(
                                ciTree.RepInfo,
                                dedicatedServer,
                                ciTree.XlinkNode.ClientXLink,
                                ciResult.CreatedChangesetId);
                        }

                        TransactionManager.Get().CommitServerTransaction(dedicatedServer);
                        ciTree.bIsCommited = true;
                        ciTree.CreatedChangesetId = ciResult.CreatedChangesetId;
                        return;
                    }

                    // Nested mounts get their reused directories recorded first, inside this
                    // workspace transaction and through the shared updater.
                    AddedDirsLoadedFromHeadUpdater.UpdateAddedDirsLoadedFromHeadUnderMount(
                        ciTree.Mount, reusedDirs, mCiChangesFinder, mWkUpdater);

                    // The finder is built without the added-node translation so that `addedNodes`
                    // can be kept for `SaveNewDirectories` below. The translation is then applied
                    // in the next step.
                    finder = CheckinResultFinderBuilder.BuildFinderWithoutAddedTranslation(
                        ciTree.Mount.Mount,
                        ciResult.Tree.Data,
                        ciTree.HeadChgTree,
                        XlinkResolver.Get(),
                        mCiChangesFinder);
      
                    addedNodes = CheckinResultFinderBuilder.TranslateAddedNodes(
                        ciResult.Tree.Data, ciTree.HeadChgTree, finder);

                    // We need to update the result finder with the items loaded in the previous
                    // steps because they don't have the added node translation and, therefore,
                    // they will never be updated.
                    MountAddedDirsLoadedFromHead reusedDirsUnderThisMount =
                        reusedDirs.GetMountAddedDirsLoadedFromHead(ciTree.Mount.Id);
                    reusedDirsUnderThisMount.UpdateResultFinderWithReusedItems(finder);

                    UpdateResult(ciTree, ciResult, dedicatedServer, finder);

                    TransactionManager.Get().CommitServerTransaction(dedicatedServer);
                    
                    UpdateFsProtectionOnDisk.TryUpdate(
                        mWkInfo.ClientPath, ciTree.Mount.Id, mCiChangesFinder, finder);

                    ciTree.bIsCommited = true;
                    ciTree.CreatedChangesetId = ciResult.CreatedChangesetId;
                }
                catch
                {
                    // Any failure after the server transaction starts rolls it back here. The
                    // rethrow then reaches the outer handlers, which roll back the workspace
                    // transaction.
                    TransactionManager.Get().RollbackServerTransaction(dedicatedServer);
                    throw;
                }

                if (!ciTree.IsShelve)
                    TransactionManager.Get().CommitWorkspaceTransaction(mWkInfo);
            }
            catch (CmMergeNeededException)
            {
                // A merge-needed response is not rethrown: the workspace changes are undone, the
                // event is logged, and the tree stays uncommitted.
                if (!ciTree.IsShelve)
                    TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);

                mLog.InfoFormat("Merge needed exception when checking in into rep:{0}",
                    ciTree.RepInfo.GetRepSpec());

                return;
            }
            catch
            {
                if (!ciTree.IsShelve)
                    TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);

                throw;
            }

            // This runs only after both transactions have committed, because every failure path
            // above returns or rethrows first.
            FullyCheckedDirectoriesAdder.SaveNewDirectories(
                mWkInfo, ciTree.Mount.Mount.Id, addedNodes, finder);

            if (!ciResult.HasAfterTrigger)
                return;

            // A failing after-checkin trigger does not undo the committed checkin. The error is
            // stored on the tree instead of being thrown.
            try
            {
                ExecuteAfterCheckinTrigger(dedicatedServer, srvTrId);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "The after-checkin trigger has failed for mount {0} on {1}. Error:{2}",
                    ciTree.Mount.RepSpec, ciTree.Mount.MountPath, ex.Message);

                ciTree.AfterCiTriggerError = ex;
            }
        }

        CheckInResult ConfirmCheckinOnServer(
            string dedicatedServer,
            CheckinTree ciTree,
            string comment)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(dedicatedServer);

            // The server is given the head changeset the tree was built on as the parent, and an
            // empty set of pending merge links.
            CheckinSource ciSource = new CheckinSource();
            ciSource.comment = comment;
            ciSource.pendingMergeLinks = new SerializedPendingMergeLinks(null);
            ciSource.parentCset = ciTree.HeadChangeset;

            // For a shelve, `GetBranchId` returns -1 instead of a branch id.
            return itemHandler.CheckIn(ciTree.RepInfo.Id, ciTree.GetBranchId(),
                new SerializedTreeChangedNode(ciTree.RepInfo.Id, ciTree.HeadChgTree, true),
                ciSource);
        }

        void UpdateResult(
            CheckinTree ciTree,
            CheckInResult ciResult,
            string dedicatedServer,
            IResultFinder resultFinder)
        {
            // When the tree belongs to an xlink, the xlink is first moved to the new changeset and
            // then stored in the finder under its GUID, so the workspace result update picks it
            // up.
            if (ciTree.XlinkNode != null)
            {
                UpdateXlinkTargetCset(
                    ciTree.RepInfo,
                    dedicatedServer,
                    ciTree.XlinkNode.ClientXLink,
                    ciResult.CreatedChangesetId);

                resultFinder.UpdateXlinkResult(
                    ciTree.XlinkNode.ClientXLink.GUID,
                    ciTree.XlinkNode.ClientXLink);
            }

            mWkUpdater.UpdateCheckinResult(
                ciTree.Mount, ciTree.BrInfo, resultFinder, true);
        }

        static void UpdateXlinkTargetCset(
            RepositoryInfo repInfo,
            string dedicatedServer,
            ClientXlink clientXLink,
            long createdChangesetId)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(dedicatedServer);

            ChangesetInfo csInfo = itemHandler.GetChangesetInfo(
                repInfo.Id, createdChangesetId);

            // A changeset id that the server cannot resolve is treated as an error, and the xlink
            // is left unchanged.
            if (csInfo == null)
                throw new CmException("CHANGESET_DOESNTEXIST", createdChangesetId);

            clientXLink.SetNewChangeset(csInfo.GUID);
            clientXLink.ChangesetId = createdChangesetId;
        }

        void ExecuteAfterCheckinTrigger(
            string server,
            Guid trId)
        {
            ITriggerHandler trhandler = CmConnection.Get().GetTriggerHandler(server);
            trhandler.ExecuteAfterTrigger(trId);
        }

        bool mbKeepLocked;
        WorkspaceInfo mWkInfo;
        ResultUpdater mWkUpdater;
        readonly CheckinChangesFinder mCiChangesFinder;

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
