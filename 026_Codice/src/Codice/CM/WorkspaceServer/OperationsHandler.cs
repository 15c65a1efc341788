/*
 * Runs the workspace operations of a version-control client (add, checkout, checkin, shelve, copy,
 * move, remove, load and unload, xlink editing, revision type changes, merge bookkeeping) against
 * a workspace tree and the server. A typical public operation finds the WorkspaceInfo for its
 * first path, opens a workspace transaction on TransactionManager with a locking type, does the
 * work through a WorkspaceTreeOperations instance, then commits, rolling back on any exception
 * before rethrowing. Checkin also opens a server transaction inside the workspace one, commits the
 * server side first, and afterwards fires after-checkin triggers on the servers that requested
 * them. Merge-link state lives in several data stores that checkin cleans and, on failure,
 * restores. Writable-xlink merge conflicts are converted to their common form before server calls
 * and mapped back to client objects afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.CM.WorkspaceServer.DataStore.Merge;
using Codice.CM.WorkspaceServer.Lock;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    using Client = Codice.Client;

    /// <summary>
    /// Lazily created single instance reached through Get; the class keeps no per-operation state
    /// in fields, only the instance and three loggers, so every operation passes its workspace,
    /// tree and resolvers explicitly between helpers.
    /// </summary>
    public class OperationsHandler : IOperationsHandler
    {
        /// <summary>
        /// Creates the instance on the first call and returns that same instance on each later
        /// call.
        /// </summary>
        public static OperationsHandler Get()
        {
            if (mInstance == null)
                mInstance = new OperationsHandler();
            return mInstance;
        }

        /// <summary>
        /// Adds each AddInfo path to the workspace in one transaction. The workspace is taken from
        /// the first path that resolves to one, and all infos are then added to it. With
        /// IgnoreFailed set, per-item failures become SkippedErrors and the rest still commit;
        /// without it, the first failure rolls the whole batch back and propagates.
        /// </summary>
        public WkAddResult AddItem(List<AddInfo> infos, OpAddOptions options)
        {
            WkAddResult addResult = new WkAddResult();
            CmAssert.CheckForNullParam(infos);
            // An empty list returns a result with an empty node array and opens no transaction.
            if (infos == null || infos.Count == 0)
            {
                addResult.AddWkTreeNode = new AddWorkspaceTreeNode[0];
                return addResult;
            }

            WorkspaceInfo wkInfo = GetWorkspaceInfo(infos, options);

            // A null workspace here means no path resolved: without IgnoreFailed, GetWorkspaceInfo
            // stops at the first path, so the error names infos[0].
            if (wkInfo == null)
            {
                if (!IsOptionEnabled(OpAddOptions.IgnoreFailed, options))
                    throw new CmException("ISNOT_WK", infos[0].Name);

                // With IgnoreFailed every info, including any that might lie in a workspace, is
                // reported as skipped with ISNOT_WK, and nothing is added.
                foreach (AddInfo curInfo in infos)
                {
                    addResult.SkippedErrors.Add(new ItemError(curInfo.Name,
                        new CmException("ISNOT_WK", curInfo.Name)));
                }

                addResult.AddWkTreeNode = new AddWorkspaceTreeNode[0];
                return addResult;
            }

            List<AddWorkspaceTreeNode> addWorkspaceTrees = new List<AddWorkspaceTreeNode>();

            // The transaction is opened before the branch resolver cache is enabled and before the
            // loop, so every item shares one commit or rollback.
            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.Add);

            IWorkingBranchIdResolver coBrResolver = WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo);
            // Turning on the resolved-branch cache lets repeated lookups for paths in the same
            // directory reuse a resolved working branch across the batch.
            coBrResolver.EnableResolvedBranchCache();

            try
            {
                var wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
                var wkTreeOperations = new WorkspaceTreeOperations(wkInfo);
                // One node cache is shared by all items so the duplicate and parent lookups in the
                // private AddItem can reuse nodes already loaded in this batch.
                var wkViewNodeCache = new WorkspaceTreeNodeCache();
                foreach (AddInfo curInfo in infos)
                {
                    // The inner catch decides per item; when it rethrows, the outer catch below
                    // rolls back everything added so far, including items that had succeeded.
                    try
                    {
                        AddWorkspaceTreeNode addWorkspaceTree =
                            AddItem(wkInfo, curInfo, options, wkTree, wkTreeOperations, coBrResolver, wkViewNodeCache);

                        addWorkspaceTrees.Add(addWorkspaceTree);
                    }
                    catch (Exception e)
                    {
                        if (!IsOptionEnabled(OpAddOptions.IgnoreFailed, options))
                            throw;

                        // A null AddInfo is recorded under an empty name so the error still
                        // appears in SkippedErrors.
                        ItemError result = new ItemError(curInfo == null ? string.Empty : curInfo.Name, e);
                        addResult.SkippedErrors.Add(result);
                    }
                }

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }

            addResult.AddWkTreeNode = addWorkspaceTrees.ToArray();

            return addResult;
        }

        /// <summary>
        /// Returns the workspace of the first info whose name resolves to one. Without IgnoreFailed
        /// only infos[0] is tried: if it is not in a workspace the method returns null at once.
        /// With IgnoreFailed unresolved paths are skipped, so for paths [a, b] where only b is in a
        /// workspace, b's workspace is returned.
        /// </summary>
        WorkspaceInfo GetWorkspaceInfo(
            List<AddInfo> infos,
            OpAddOptions options)
        {
            foreach (AddInfo info in infos)
            {
                WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(info.Name);

                if (wkInfo != null)
                    return wkInfo;

                if (IsOptionEnabled(OpAddOptions.IgnoreFailed, options))
                    continue;

                return null;
            }

            return null;
        }

        /// <summary>
        /// Adds a single path: rejects it if the tree already has a loaded revision at that path,
        /// requires a loaded parent directory, optionally checks the xlink rule, resolves and
        /// validates the working branch, checks out the parent directory if needed, and finally
        /// asks the tree operations to add the item with the parent's repository info and a default
        /// SEID for its server.
        /// </summary>
        private AddWorkspaceTreeNode AddItem(
            WorkspaceInfo wkInfo,
            AddInfo info,
            OpAddOptions options,
            WorkspaceTree wkTree,
            WorkspaceTreeOperations wkTreeOp,
            IWorkingBranchIdResolver coBrResolver,
            WorkspaceTreeNodeCache wkNodeCache)
        {
            CmAssert.CheckForNullParams(info);
            CmAssert.CheckForEmptyStringParam(info.Name);

            string pathAdded = info.Name;

            // A loaded node at the target path means the item is already controlled, so
            // ITEM_EXISTS is raised with the path translated to repository form.
            WorkspaceTreeNode duplicateRevInfo =
                wkTree.GetLoadedRevisionForItemWithNodeCache(pathAdded, wkNodeCache);
            if (duplicateRevInfo != null)
                throw new CmException("ITEM_EXISTS",
                    WorkspacePath.ClientToCM(info.Name, wkInfo.ClientPath));

            // Path.GetDirectoryName returns null or empty for a root path, which the following
            // assertion rejects, so the workspace root itself cannot be added.
            string parentDir = Path.GetDirectoryName(pathAdded);

            CmAssert.CheckForEmptyStringParam(parentDir);

            WorkspaceTreeNode parentRevInfo =
                wkTree.GetLoadedRevisionForItemWithNodeCache(parentDir, wkNodeCache);

            CmAssert.CheckCmNull(parentRevInfo,
                "PARENT_NOT_IN_REP", pathAdded, parentDir);

            if (!IsOptionEnabled(OpAddOptions.SkipUnderModifiableXlinkCheck, options))
                wkTreeOp.CheckIsUnderModifiableXlink(pathAdded);

            long brId = coBrResolver.GetWorkingBranchIdWithBranchExpansionByPath(pathAdded);

            // The working branch id is validated before any checkout, so an unusable branch stops
            // the add before the parent directory is touched.
            CheckoutBranchChecker.CheckCheckoutBranchId(brId);

            // The parent must be checked out on the same branch before a child can be added to it;
            // DoCheckout does nothing if it already is.
            DoCheckout(wkTreeOp, parentRevInfo, brId, parentDir);

            return wkTreeOp.AddOnWk(
                GetRepInfo(parentRevInfo.RepSpec), info, brId,
                GetDefaultSEIDForServer(parentRevInfo.RepSpec.Server));
        }

        /// <summary>
        /// Looks up the connection's profile for the server and derives the SEID from that
        /// profile's server, SEID working mode and security config; a server with no profile yields
        /// null, which is passed on to AddOnWk unchanged.
        /// </summary>
        SEID GetDefaultSEIDForServer(string server)
        {
            CmConnection conn = CmConnection.Get();
            ServerProfile profile = conn.GetProfileManager().GetProfileForServer(server);
            if (profile == null)
                return null;

            return UserInfo.GetSeidFromConfiguration(profile.Server,
                profile.GetSEIDWorkingMode(),
                profile.SecurityConfig,
                conn);
        }

        /// <summary>
        /// Checks in one mount's changes. Errors are not thrown: any failure is stored in CiError,
        /// the workspace transaction is rolled back and merge-link stores that were already cleaned
        /// are restored. Only a successful checkin whose server result asks for it runs
        /// after-checkin triggers, using the server transaction id.
        /// </summary>
        public WkCheckInResult OpCheckIn(CheckinOperationData ciData)
        {
            // Nothing to send when there is neither a changed tree nor a pending merge link, so an
            // empty result is returned without opening a transaction.
            if (ciData.ChangedTree == null && ciData.PendingMergeLinks.Length == 0)
                return new WkCheckInResult();

            Guid transactionId;

            WkCheckInResult result = new WkCheckInResult();

            List<string> afterCheckinTriggerServer = new List<string>();

            // ticks and perfTime carry Environment.TickCount milliseconds between phases; each log
            // line reports the difference and ticks is then moved forward so the next phase is
            // timed from there.
            int ticks = Environment.TickCount;
            int perfTime = ticks;

            CheckinSource ciSource = BuildCheckinSourceFromData(ciData);

            // The server call, the trigger list and the server transaction commit all use the
            // dedicated server for the repository's server, so the transaction is committed on the
            // same server that performed the checkin.
            string dedicatedServer = CmConnection.Get().GetDedicatedServer(ciData.RepInfo.Server);

            // These flags record which merge stores were cleaned, so the outer catch restores only
            // those stores whose contents were actually removed.
            bool isMergesToCheckinCleaned = false;
            bool isMergesChangesCleaned = false;

            CheckInResult checkinResult = null;

            TransactionManager.Get().CreateWorkspaceTransaction(ciData.WkInfo, LockingOperationType.Checkin);
            try
            {
                // The server transaction sits inside the workspace transaction: the inner catch
                // rolls back the server transaction, then rethrows into the outer catch which
                // rolls back the workspace.
                transactionId = TransactionManager.Get().CreateServerTransaction();

                try
                {
                    IItemHandler itemHandler = CmConnection.Get().GetItemHandler(dedicatedServer);

                    SerializedTreeChangedNode serializedChangedNode = new SerializedTreeChangedNode(
                        ciData.RepInfo.Id, ciData.ChangedTree, true);

                    checkinResult = itemHandler.CheckIn(
                        ciData.RepInfo.Id, ciData.BrId, serializedChangedNode, ciSource);

                    // Only the dedicated server is ever added, and only when the checkin result
                    // reports an after trigger; ExecuteAfterCheckinTrigger later iterates this
                    // list.
                    if (checkinResult.HasAfterTrigger)
                        afterCheckinTriggerServer.Add(dedicatedServer);

                    perfTime = Environment.TickCount;
                    mPerfLog.InfoFormat("Checkin -   OP - ItemHandler.Checkin: {0}ms (Server:{1})",
                        perfTime - ticks, ciData.RepInfo.Server);

                    ticks = perfTime;

                    // Checked-out items are collected from the changed tree before the workspace
                    // tree is updated, so UnlockItemsAfterCheckin still sees which items were
                    // checked out when releasing their locks.
                    List<TreeChangedNode> checkoutItemsInWk = LockedCandidatesSearcher.GetCheckedOutItems(
                        ciData.ChangedTree);

                    WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(ciData.WkInfo);

                    // Xlink nodes in the returned tree get their root revisions filled before
                    // CheckinOnWk consumes the tree, so xlinked subtrees are stored with resolved
                    // revisions.
                    FillXlinkRootRevisions(checkinResult.Tree.Data, ciData.RepInfo, ciData.RepInfo.Server);

                    result.NewXlinkTarget = GetNewXlinkTarget(ciData, checkinResult.CreatedChangesetId, itemHandler);

                    result.WkTreeNodes = wkTreeOp.CheckinOnWk(ciData,
                        checkinResult.Tree.Data,
                        checkinResult.CreatedChangesetId,
                        result.NewXlinkTarget);

                    perfTime = Environment.TickCount;
                    mPerfLog.InfoFormat("Checkin -   OP - Process WkRevisions : {0}ms", perfTime - ticks);
                    ticks = perfTime;

                    // Merge-to-checkin links and merge changes for this mount are cleared only
                    // after the workspace tree was updated; each flag is set right after its store
                    // is cleaned.
                    MergesToCheckinDataStore.CleanMount(ciData.WkInfo, ciData.Mount.Mount);
                    isMergesToCheckinCleaned = true;

                    MergesChangesDataStore.CleanMount(ciData.WkInfo, ciData.Mount.Id);
                    isMergesChangesCleaned = true;

                    UnlockItemsAfterCheckin(
                        ciData.WkInfo, ciData.Mount, ciData.Branch,
                        checkoutItemsInWk,
                        result.WkTreeNodes);

                    // The server transaction is committed before the created changeset ids are
                    // copied into the result and before the workspace transaction commits.
                    TransactionManager.Get().CommitServerTransaction(dedicatedServer);

                    result.CreatedChangesetId = checkinResult.CreatedChangesetId;
                    // += on CreatedChangeset appends the server's CreatedChangesets to whatever
                    // the new result already holds.
                    result.CreatedChangeset += checkinResult.CreatedChangesets;
                }
                catch
                {
                    TransactionManager.Get().RollbackServerTransaction(dedicatedServer);
                    throw;
                }

                TransactionManager.Get().CommitWorkspaceTransaction(ciData.WkInfo);

                mPerfLog.InfoFormat("CheckIn -   OP - Commit: {0}ms", perfTime - ticks);
            }
            catch (Exception e)
            {
                result.CiError = e;

                // Rollback helpers here catch and log their own errors, so a failing restore
                // cannot hide the original exception already stored in CiError.
                TryRollbackWorkspaceTransaction(ciData.WkInfo);

                if (isMergesToCheckinCleaned)
                    TryRestoreMergesToCheckin(ciData);

                if (isMergesChangesCleaned)
                    TryRestoreMergesChanges(ciData);

                return result;
            }

            // After-trigger execution happens outside both transactions, once everything is
            // committed.
            if (!checkinResult.HasAfterTrigger)
                return result;

            ExecuteAfterCheckinTrigger(transactionId, afterCheckinTriggerServer, result);

            return result;
        }

        /// <summary>
        /// Builds the new target of the xlink that holds the checked-in mount: a clone of the xlink
        /// found at the workspace base path, pointed at the new changeset's GUID and id. Returns
        /// null for the workspace root mount or when no xlink node sits at the base path.
        /// </summary>
        private ClientXlink GetNewXlinkTarget(CheckinOperationData ciData, long ciCset, IItemHandler itemHandler)
        {
            if (ciData.Mount.IsWorkspaceRoot)
                return null;

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(ciData.WkInfo);

            // UnsafeGetInternalNode is only called while the reader lock is held; the finally
            // block releases the lock even if fetching the changeset info throws.
            wkTree.AcquireReaderLock();

            try
            {
                XlinkWorkspaceTreeNode xlinkNode =
                    wkTree.UnsafeGetInternalNode(ciData.WorkspaceBasePath) as XlinkWorkspaceTreeNode;

                if (xlinkNode == null)
                    return null;

                ChangesetInfo csetInfo = itemHandler.GetChangesetInfo(
                    ciData.RepInfo.Id, ciCset);

                // The xlink is cloned so the node stored in the workspace tree keeps its old
                // target; only the clone is moved to the new changeset.
                ClientXlink newXlinkTarget = xlinkNode.Xlink.CloneClientXlink();

                newXlinkTarget.SetNewChangeset(csetInfo.GUID);

                newXlinkTarget.ChangesetId = ciCset;

                return newXlinkTarget;

            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Rolls back the workspace transaction without letting a rollback failure escape; the
        /// error message and stack trace are logged instead.
        /// </summary>
        void TryRollbackWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            try
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
            }
            catch (Exception ex)
            {
                mCheckinLog.ErrorFormat(
                    "The rollback cannot be done on the workspace. Error: {0}",
                    ex.Message);

                mCheckinLog.Debug(ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-adds each pending merge link of the checkin data to the merge-to-checkin store for
        /// the mount, undoing the CleanMount done during checkin. Null links mean there is nothing
        /// to restore; a failure is logged, not thrown.
        /// </summary>
        void TryRestoreMergesToCheckin(CheckinOperationData ciData)
        {
            if (ciData.PendingMergeLinks == null)
                return;

            try
            {
                IStoreMergeLinksToCheckin mergesToCheckinStorer = MergeDataStoreFactory.BuildMergesToCheckinStorer();

                foreach (PendingMergeLink pendingMerge in ciData.PendingMergeLinks)
                {
                    mergesToCheckinStorer.AddMerge(ciData.WkInfo, ciData.Mount.Mount, pendingMerge);
                }
            }
            catch (Exception ex)
            {
                mCheckinLog.ErrorFormat(
                    "The merge links cannot be restored for wk {0} mount {1}. Error: {2}",
                    ciData.WkInfo.ClientPath, ciData.Mount.MountPath, ex.Message);
            }
        }

        /// <summary>
        /// Re-adds the revision merges of each pending merge link to the merge changes store for
        /// the mount id; links with no revision merges are skipped since they add nothing. Failures
        /// are logged only.
        /// </summary>
        void TryRestoreMergesChanges(CheckinOperationData ciData)
        {
            if (ciData.PendingMergeLinks == null)
                return;

            try
            {
                foreach (PendingMergeLink pendingMerge in ciData.PendingMergeLinks)
                {
                    if (pendingMerge.RevisionMerges == null || pendingMerge.RevisionMerges.Length == 0)
                        continue;

                    MergesChangesDataStore.AddChanges(
                        ciData.WkInfo,
                        ciData.Mount.Id,
                        pendingMerge,
                        pendingMerge.RevisionMerges);
                }
            }
            catch (Exception ex)
            {
                mCheckinLog.ErrorFormat(
                    "The merge changes cannot be restored for wk {0} mount {1}. Error: {2}",
                    ciData.WkInfo.ClientPath, ciData.Mount.MountPath, ex.Message);
            }
        }

        /// <summary>
        /// Copies the comment, pending merge links (wrapped for serialization), UTC time ticks and
        /// parent changeset of the checkin data into the source object sent to the server with the
        /// tree.
        /// </summary>
        CheckinSource BuildCheckinSourceFromData(CheckinOperationData ciData)
        {
            CheckinSource source = new CheckinSource();
            source.comment = ciData.Comment;
            source.pendingMergeLinks = new SerializedPendingMergeLinks(ciData.PendingMergeLinks);
            source.utcTimeTicks = ciData.UtcTimeTicks;
            source.parentCset = ciData.ParentChangesetId;

            return source;
        }

        /// <summary>
        /// Walks the checked-in tree depth first. At each xlink node it stores the xlinked root
        /// revision and switches parentRepInfo to the xlink's target repository, so descendants
        /// resolve nested xlinks relative to that repository. Because parentRepInfo is a parameter,
        /// the switch applies only inside that subtree; siblings keep the outer repository.
        /// </summary>
        private void FillXlinkRootRevisions(TreeNode resultNode, RepositoryInfo parentRepInfo, string ciServer)
        {
            if (resultNode == null)
                return;

            if (XlinkTreeNode.IsXlinkNode(resultNode))
            {
                Xlink xlink = XlinkTreeNode.GetXlink(resultNode);

                // A node detected as an xlink whose Xlink cannot be read keeps its revision and
                // does not switch repository, but its children are still visited.
                if (xlink != null)
                {
                    resultNode.RevInfo = GetXlinkRootRevision(xlink, parentRepInfo, ciServer);

                    parentRepInfo = XlinkResolver.Get().GetRepositoryInfo(
                        xlink, parentRepInfo);
                }
            }

            if (!resultNode.HasChildren)
                return;

            foreach (TreeNode child in resultNode.Children)
            {
                FillXlinkRootRevisions(
                    child,
                    parentRepInfo, ciServer);
            }
        }

        /// <summary>
        /// When the xlink's repository is on a different server than the checkin, the current
        /// transaction is removed from the call context for the lookup and put back in finally, so
        /// the lookup runs outside the checkin's transaction and the transaction is restored even
        /// if it throws.
        /// </summary>
        private RevisionInfo GetXlinkRootRevision(Xlink xlink, RepositoryInfo parentRepInfo,
            string ciServer)
        {
            if (AreSameServer(xlink, parentRepInfo, ciServer))
            {
                return DoGetXlinkRootRevision(xlink, parentRepInfo);
            }

            Guid transactionData = CmCallContext.Current.GetCurrentTransaction();

            CmCallContext.Current.CleanCurrentTransaction();

            try
            {
                return DoGetXlinkRootRevision(xlink, parentRepInfo);
            }
            finally
            {
                CmCallContext.Current.SetCurrentTransaction(transactionData);
            }
        }

        /// <summary>
        /// Resolves the xlink's repository spec relative to the parent repository and compares its
        /// server with the checkin server through ServerLocator rather than by plain string
        /// comparison.
        /// </summary>
        private bool AreSameServer(Xlink xlink, RepositoryInfo parentRepInfo, string ciServer)
        {
            RepositorySpec xlinkRepSpec = XlinkResolver.Get().
               GetValidRepositorySpec(xlink, parentRepInfo);

            return ServerLocator.Get().AreSameServer(ciServer, xlinkRepSpec.Server);
        }

        private RevisionInfo DoGetXlinkRootRevision(
            Xlink xlink, RepositoryInfo parenRepInfo)
        {
            return SelectorSolver.TreeSolver.GetXlinkedRootRevision(xlink, parenRepInfo);
        }

        /// <summary>
        /// Returns the workspace node for a client path, asking the optional resolver first and
        /// falling back to the workspace tree by parent directory and item name. A node missing
        /// from the tree, or one without RevInfo, is rejected with CANT_LOCATE_REVISION_FOR_ITEM.
        /// </summary>
        private WorkspaceTreeNode GetWkNode(
            WorkspaceNodeFromPathResolver resolver, WorkspaceInfo wkInfo, string path)
        {
            WorkspaceTreeNode wkTreeNode = null;

            if (resolver != null)
                wkTreeNode = resolver.GetWkTreeNode(path);

            if (wkTreeNode != null)
                return wkTreeNode;

            string itemName;
            string parentDir = WorkspacePath.GetWorkspaceItemDirectory(path, wkInfo.ClientPath, out itemName);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            wkTreeNode = wkTree.GetLoadedRevisionForItem(parentDir, itemName);

            CmAssert.CheckCmNull(wkTreeNode,
                "CANT_LOCATE_REVISION_FOR_ITEM", path);

            CmAssert.CheckCmNull(wkTreeNode.RevInfo,
                "CANT_LOCATE_REVISION_FOR_ITEM", path);

            return wkTreeNode;
        }

        /// <summary>
        /// Sends the changed tree to the server as a checkin on branch id -1 under a workspace
        /// transaction, with no server transaction. Unlike OpCheckIn it fills no xlink root
        /// revisions, leaves the workspace tree, merge stores and locks untouched and runs no
        /// triggers. Failures go to CiError after a rollback instead of being thrown.
        /// </summary>
        public WkCheckInResult OpShelve(CheckinOperationData ciData)
        {
            int ticks = Environment.TickCount;

            // The timer starts before this check, but an early return for a null changed tree logs
            // nothing.
            if (ciData.ChangedTree == null)
                return new WkCheckInResult();

            CheckinSource ciSource = BuildCheckinSourceFromData(ciData);

            CheckInResult checkinResult = null;

            WkCheckInResult result = new WkCheckInResult();

            TransactionManager.Get().CreateWorkspaceTransaction(ciData.WkInfo, LockingOperationType.Checkin);

            try
            {
                IItemHandler itemHandler = CmConnection.Get().GetItemHandler(ciData.RepInfo.Server);

                SerializedTreeChangedNode serializedChangedNode = new SerializedTreeChangedNode(
                    ciData.RepInfo.Id, ciData.ChangedTree, true);

                checkinResult = itemHandler.CheckIn(
                    ciData.RepInfo.Id, -1, serializedChangedNode, ciSource);

                result.CreatedChangesetId = checkinResult.CreatedChangesetId;

                result.CreatedChangeset += checkinResult.CreatedChangesets;

                result.NewXlinkTarget = GetNewXlinkTarget(ciData, checkinResult.CreatedChangesetId, itemHandler);

                TransactionManager.Get().CommitWorkspaceTransaction(ciData.WkInfo);

                mPerfLog.InfoFormat("OpShelve. Total time : {0} ms", Environment.TickCount - ticks);

                return result;
            }
            catch(Exception e)
            {
                result.CiError = e;

                TryRollbackWorkspaceTransaction(ciData.WkInfo);

               return result;
            }
        }

        /// <summary>
        /// Applies copied nodes to the workspace in one transaction. The workspace is found from
        /// the first node's name and used for all nodes; a null list fails the assertion and an
        /// empty list returns without a transaction.
        /// </summary>
        public void OpCopy(IList<WorkspaceTreeNode> copiedWkNodes)
        {
            CmAssert.AssertIsNotNull(copiedWkNodes);

            if (copiedWkNodes.Count == 0)
                return;

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(copiedWkNodes[0].Name);

            CmAssert.CheckCmNull(wkInfo,
                "ISNOT_WK", copiedWkNodes[0].Name);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.Copy);

            try
            {
                OpCopiedApplier copiedApplier = new OpCopiedApplier(wkInfo,
                    WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo));

                copiedApplier.Apply(copiedWkNodes);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Checks out paths in a single workspace transaction and returns the checked-out nodes
        /// plus per-path skipped errors. Every path must be non-empty. Paths are first filtered by
        /// WorkspacePathsClassifier; a null classification ends with whatever errors it recorded.
        /// </summary>
        public WkCheckoutResult OpCheckout(string[] paths, OpCheckoutOptions options)
        {
            CmAssert.AssertIsNotNull(paths);

            foreach (string path in paths)
                CmAssert.CheckForEmptyStringParam(path);

            WkCheckoutResult result = new WkCheckoutResult();
            result.WkNodes = new List<WorkspaceTreeNode>();

            if (paths.Length == 0)
                return result;

            WorkspacePathsClassifier.WorkspacePaths wkPaths =
                WorkspacePathsClassifier.GetValidWorkspacePaths(
                    paths, result.SkippedErrors, !IsOptionEnabled(OpCheckoutOptions.IgnoreFailed, options),
                    "checkout");

            if (wkPaths == null)
                return result;

            // The tree operations object comes from WorkspaceTreeOperationsCache rather than being
            // constructed per path, and is reused for every path in the loop.
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperationsCache().Get(wkPaths.WkInfo);

            IWorkingBranchIdResolver coBrResolver = WorkingBranchResolverProvider.GetWorkingBranchResolver(wkPaths.WkInfo);

            ConditionalLockResult conditionalLockResult = null;

            TransactionManager.Get().CreateWorkspaceTransaction(wkPaths.WkInfo, LockingOperationType.Checkout);

            try
            {
                coBrResolver.EnableResolvedBranchCache();

                // With IgnoreFailed, locks are attempted for all paths before any checkout; paths
                // whose lock failed are skipped by CheckoutItem instead of aborting the batch.
                if (IsOptionEnabled(OpCheckoutOptions.IgnoreFailed, options))
                {
                    conditionalLockResult = ConditionalItemsLocker.TryToLock(wkPaths.WkInfo, wkPaths.Paths);
                }

                foreach (string path in wkPaths.Paths)
                {
                    CheckoutItem(wkPaths.WkInfo, path, options, result, wkTreeOp, coBrResolver, conditionalLockResult);
                }

                // Without IgnoreFailed, locks are taken after all checkouts succeed, unless
                // SkipLock is set; with IgnoreFailed this step never runs since locking was done
                // up front.
                if (!IsOptionEnabled(OpCheckoutOptions.SkipLock, options) &&
                    !IsOptionEnabled(OpCheckoutOptions.IgnoreFailed, options))
                {
                    LockCheckedOutItems(wkPaths.WkInfo, paths);
                }

                TransactionManager.Get().CommitWorkspaceTransaction(wkPaths.WkInfo);
            }
            catch
            {
                // On failure the workspace is rolled back and any locks taken by TryToLock are
                // reverted, so a failed checkout leaves no locks it had obtained conditionally.
                TransactionManager.Get().RollbackWorkspaceTransaction(wkPaths.WkInfo);

                if (conditionalLockResult != null)
                    ItemsLocker.RevertLocked(conditionalLockResult.LockedItems);

                throw;
            }

            return result;
        }

        /// <summary>
        /// Checks out one path and records its node or a skipped error. A failed conditional lock
        /// or a CheckoutOnWk that returns false (ALREADY_CO_IN_WK_OR_PRIVATE) is always recorded as
        /// skipped, whatever the options; other exceptions are rethrown unless IgnoreFailed is set.
        /// </summary>
        void CheckoutItem(
            WorkspaceInfo wkInfo,
            string path,
            OpCheckoutOptions options,
            WkCheckoutResult coResult,
            WorkspaceTreeOperations wkTreeOp,
            IWorkingBranchIdResolver coBrResolver,
            ConditionalLockResult conditionalLockResult)
        {
            try
            {
                CmException lockError;

                if (conditionalLockResult != null &&
                    conditionalLockResult.FailedLocksPaths.TryGetValue(path, out lockError))
                {
                    coResult.SkippedErrors.Add(new ItemError(path, lockError));
                    return;
                }

                if (!IsOptionEnabled(OpCheckoutOptions.SkipUnderModifiableXlinkCheck, options))
                    wkTreeOp.CheckIsUnderModifiableXlink(path);

                long brId = coBrResolver.GetWorkingBranchIdWithBranchExpansionByPath(path);

                bool success = wkTreeOp.CheckoutOnWk(path, GetCheckoutBranchId(
                    wkInfo, brId, path));
                if (!success)
                {
                    coResult.SkippedErrors.Add(new ItemError(path,
                        new CmException("ALREADY_CO_IN_WK_OR_PRIVATE", path)));
                    return;
                }

                // The node is read back from the tree after the checkout so the result holds its
                // state as now stored in the workspace.
                coResult.WkNodes.Add(GetWkNode(null, wkInfo, path));
            }
            catch (Exception e)
            {
                if (!IsOptionEnabled(OpCheckoutOptions.IgnoreFailed, options))
                    throw;

                coResult.SkippedErrors.Add(new ItemError(path, e));
            }
        }

        /// <summary>
        /// Returns the resolved branch id unless it is -1. For -1, a path that is a read-only xlink
        /// takes the branch of the xlink node's revision; for a path that is not an xlink, or a
        /// writable xlink, the -1 id is passed to CheckoutBranchChecker.CheckCheckoutBranchId
        /// first.
        /// </summary>
        long GetCheckoutBranchId(WorkspaceInfo wkInfo, long coBrId, string path)
        {
            if (coBrId != -1)
                return coBrId;

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            wkTree.AcquireReaderLock();

            try
            {
                XlinkWorkspaceTreeNode xlinkNode =
                    wkTree.UnsafeGetInternalNode(path) as XlinkWorkspaceTreeNode;

                if (xlinkNode == null || xlinkNode.Xlink.Writable)
                    CheckoutBranchChecker.CheckCheckoutBranchId(coBrId);

                return xlinkNode.RevInfo.BranchId;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Rebases one checked-out item onto the given revision, using the working branch resolved
        /// for its path, inside a Rebase workspace transaction.
        /// </summary>
        public void OpRebaseCheckedOutItem(
            WorkspaceInfo wkInfo, RevisionInfo rebasedRevision, string wkPath)
        {
            CmAssert.CheckForEmptyStringParam(wkPath);

            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperationsCache().Get(wkInfo);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.Rebase);

            try
            {
                wkTreeOp.RebaseCheckedOutItemOnWk(wkPath, rebasedRevision,
                    WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo).
                    GetWorkingBranchIdWithBranchExpansionByPath(wkPath));

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Locks the given paths through ItemsLocker with no workspace transaction; the list is
        /// converted to an array for the locker.
        /// </summary>
        public void LockNonCheckedOutItems(WorkspaceInfo wkInfo, List<string> paths)
        {
            CmAssert.AssertForNullParams(paths);

            ItemsLocker operationLocker = new ItemsLocker(wkInfo);
            operationLocker.LockNonCheckedOutItems(paths.ToArray());
        }

        /// <summary>
        /// Locks copied items, pairing paths with revisions as ItemsLocker expects; neither list
        /// may be null.
        /// </summary>
        public void LockCopiedItems(
            WorkspaceInfo wkInfo, IList<string> paths, IList<RevisionInfo> revInfos)
        {
            CmAssert.AssertForNullParams(paths, revInfos);

            ItemsLocker operationLocker = new ItemsLocker(wkInfo);
            operationLocker.LockCopiedItems(paths, revInfos);
        }

        /// <summary>
        /// Releases edit locks for the paths and their revisions through EditLocks without a
        /// workspace transaction.
        /// </summary>
        public void UnLockItems(WorkspaceInfo wkInfo, IList<string> paths, IList<RevisionInfo> revInfos)
        {
            CmAssert.AssertForNullParams(paths, revInfos);

            EditLocks locks = new EditLocks(wkInfo);
            locks.UnlockItems(paths, revInfos);
        }

        public void UnLockMountItems(WorkspaceInfo wkInfo, MountPointWithPath mount, IList<string> paths, IList<RevisionInfo> revInfos)
        {
            CmAssert.AssertForNullParams(mount, paths, revInfos);

            EditLocks locks = new EditLocks(wkInfo);
            locks.UnlockMountItems(mount, paths, revInfos);
        }

        /// <summary>
        /// Sets file-system protection per path, taking fsProtections[i] for paths[i], so both
        /// lists must have matching order and at least as many protections as paths. The workspace
        /// comes from the first path and the transaction uses the Merge locking type.
        /// </summary>
        public void OpSetItemFsProtection(IList<string> paths, IList<int> fsProtections)
        {
            CmAssert.AssertIsNotNull(paths);

            if (paths.Count == 0)
                return;

            foreach (string path in paths)
                CmAssert.CheckForEmptyStringParam(path);

            WorkspaceInfo wkInfo = WorkspaceCache.
                Get().FindWorkspaceForPath(paths[0]);

            CmAssert.CheckCmNull(wkInfo,
                "ISNOT_WK", paths[0]);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.Merge);

            try
            {
                WorkspaceTreeOperations wkTreeOps = new WorkspaceTreeOperations(wkInfo);
                for (int i = 0; i < paths.Count; i++)
                    wkTreeOps.SetItemFSProtectionOnWk(paths[i], fsProtections[i]);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Loads every given node into the workspace tree in one Update transaction; one failing
        /// node rolls back all loads in the call.
        /// </summary>
        public void OpLoadItems(
            WorkspaceInfo wkInfo, IList<WorkspaceTreeNode> loadedNodes)
        {
            CmAssert.AssertIsNotNull(wkInfo);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.Update);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);
                foreach (WorkspaceTreeNode loadedNode in loadedNodes)
                {
                    wkTreeOp.LoadOnWk(loadedNode);
                }

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Unloads one path from the workspace tree in a WorkspaceTree transaction, using the
        /// cached tree operations for the workspace.
        /// </summary>
        public void OpUnloadItem(string path)
        {
            CmAssert.AssertIsNotNull(path);

            CmAssert.CheckForEmptyStringParam(path);

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(path);

            CmAssert.CheckCmNull(wkInfo,
                "ISNOT_WK", path);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);
            try
            {
                WorkspaceTreeOperationsCache wkTreeOpsCache = new WorkspaceTreeOperationsCache();
                WorkspaceTreeOperations wkTreeOps = wkTreeOpsCache.Get(wkInfo);

                wkTreeOps.UnloadOnWk(path);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Moves an item in the workspace tree without creating a change; both paths must be
        /// non-empty and the workspace is taken from the source path.
        /// </summary>
        public void OpMoveWithoutCreatingChanges(string srcpath, string dstpath)
        {
            CmAssert.AssertIsNotNull(srcpath);

            CmAssert.AssertIsNotNull(dstpath);

            CmAssert.CheckForEmptyStringParam(srcpath);

            CmAssert.CheckForEmptyStringParam(dstpath);

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(srcpath);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", srcpath);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperationsCache wkTreeOpsCache = new WorkspaceTreeOperationsCache();

                WorkspaceTreeOperations wkTreeOps = wkTreeOpsCache.Get(wkInfo);

                wkTreeOps.MoveWithoutCreatingChangesOnWk(srcpath, dstpath);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Checks out a node on the given branch only when its revision is not already checked out,
        /// so calling it again for the same parent directory does nothing.
        /// </summary>
        void DoCheckout(
            WorkspaceTreeOperations wkTreeOp,
            WorkspaceTreeNode wkRev,
            long brId,
            string path)
        {
            if (wkRev.RevInfo.CheckedOut)
                return;

            wkTreeOp.CheckoutOnWk(path, brId, wkRev.RevInfo);
        }

        /// <summary>
        /// Records a structure change for a repository path without opening a transaction.
        /// </summary>
        public void OpGenerateStructureChange(WorkspaceInfo wkInfo, string cmPath)
        {
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);
            wkTreeOp.GenerateStructureChange(cmPath);
        }

        public void OpCleanStructureChanges(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);
            wkTreeOp.CleanStructureChanges();
        }

        /// <summary>
        /// Clears all merge bookkeeping for the workspace only when the workspace has no changes;
        /// with changes present it returns and every store is kept.
        /// </summary>
        public void OpCleanMergeLinks(WorkspaceInfo wkInfo)
        {
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

            if (wkTreeOp.HasChanges())
                return;

            MergesToCheckinDataStore.CleanAll(wkInfo);
            MergeProgressDataStore.CleanAll(wkInfo);
            MergesChangesDataStore.CleanAll(wkInfo);
            StoreIncomingChanges.Progress.CleanAll(wkInfo);
        }

        /// <summary>
        /// Removes only the listed merges, keyed by mount, from the three merge stores;
        /// incoming-changes progress is left untouched, unlike in OpCleanMergeLinks.
        /// </summary>
        public void OpCleanMerges(WorkspaceInfo wkInfo, Dictionary<MountPointId,
            List<PendingMergeLink>> merges)
        {
            MergesToCheckinDataStore.CleanMerges(wkInfo, merges);
            MergeProgressDataStore.CleanMerges(wkInfo, merges);
            MergesChangesDataStore.CleanMerges(wkInfo, merges);
        }

        /// <summary>
        /// Asks the server to calculate a merge. Client writable-xlink conflicts in the source are
        /// swapped for common ones before the call and restored afterwards, and the result's
        /// conflicts are mapped back to client objects. A null mount changed tree sends no
        /// workspace changes.
        /// </summary>
        public MergeResult OpFindMergeFromToWorkspace(
            WorkspaceInfo wkInfo, MergeSource mergeSource,
            ChangedNode mountChangedTree)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                mergeSource.repInfo.Server);

            MergeConflictArray clientConflictsInfo = CleanClientConflictsInfo(mergeSource);

            mergeSource.wkChanges = mountChangedTree == null ? null :
                new SerializedTreeChangedNode(mergeSource.repInfo.Id, mountChangedTree, false);

            MergeResult result = itemHandler.CalculateMerge(mergeSource);

            mMergeLog.DebugFormat("Calculate Merge - GetTotalMemory {0}",
                System.GC.GetTotalMemory(false));

            RestoreClientConflictsInfo(mergeSource, result, clientConflictsInfo);

            return result;
        }

        /// <summary>
        /// Runs a merge-to on the dedicated server and then fires its after-checkin triggers with
        /// the transaction id currently in the call context. Trigger messages go into a new
        /// WkTriggerResult that is not returned with the merge result.
        /// </summary>
        public MergeToResult OpMergeTo(MergeSource mergeSource, string comment)
        {
            string dedicatedServer = CmConnection.Get().GetDedicatedServer(mergeSource.repInfo.Server);

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(dedicatedServer);

            MergeConflictArray clientConflictsInfo = CleanClientConflictsInfo(mergeSource);

            MergeToResult mergeToResult;

            try
            {
                mergeToResult = itemHandler.MergeTo(mergeSource, comment);
            }
            catch (CmException e)
            {
                // An UNEXPECTED_ERROR while previously solved conflicts include a file conflict is
                // reported as CANNOT_MERGETO_WITH_CONFLICTS; every other CmException propagates.
                if (!IsNotSupportedMergeToError(e.KeyMessage, mergeSource.PreviousSolvedConflicts))
                    throw e;

                throw new Client.Common.CmClientException("CANNOT_MERGETO_WITH_CONFLICTS");
            }

            Guid transactionId = CmCallContext.Current.GetCurrentTransaction();

            List<string> afterCheckinTriggerServer = new List<string>();
            afterCheckinTriggerServer.Add(dedicatedServer);

            ExecuteAfterCheckinTrigger(transactionId, afterCheckinTriggerServer, new WkTriggerResult());

            RestoreClientConflictsInfo(mergeSource, mergeToResult.MergeResult, clientConflictsInfo);

            return mergeToResult;
        }

        /// <summary>
        /// Removes each path in one WorkspaceTree transaction using the workspace of the first
        /// path; an empty array returns at once, and any failure rolls back the removals already
        /// done in the call.
        /// </summary>
        public void OpRemove(string[] paths, OpRemoveOptions options)
        {
            if (paths.Length == 0)
                return;

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(paths[0]);

            IWorkingBranchIdResolver brResolver = WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                brResolver.EnableResolvedBranchCache();

                foreach (string path in paths)
                {
                    DoRemoveOpForSinglePath(wkInfo, path, options, brResolver);
                }

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Removes one path: finds its node and its parent's node, optionally checks the xlink
        /// rule, checks out the parent on the parent's working branch, releases locks of
        /// checked-out items under the path, then removes it from the tree.
        /// </summary>
        void DoRemoveOpForSinglePath(
            WorkspaceInfo wkInfo, string path,
            OpRemoveOptions options,
            IWorkingBranchIdResolver brResolver)
        {
            WorkspaceTreeNode itemWkRev = CalculateLoadedRevisionFromPath(
                wkInfo, path);

            // The stored node name replaces the caller's spelling on a case-insensitive file
            // system, so for input "SRC/a.txt" stored as "src/a.txt" the parent and lock lookups
            // use "src".
            if (PathHelper.IsCaseInsensitiveFs())
            {
                // Use the normalized name since delete might be case-insensitive
                path = itemWkRev.Name;
            }

            char directorySeparator = WorkspacePath.GetDirectorySeparator(path);

            string parentDir = WorkspacePath.GetParentDirectory(path, directorySeparator);

            WorkspaceTreeNode parentItemWkRev = CalculateLoadedRevisionFromPath(
                wkInfo, parentDir);

            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

            if (!IsOptionEnabled(OpRemoveOptions.SkipUnderModifiableXlinkCheck, options))
                wkTreeOp.CheckIsUnderModifiableXlink(path);

            long brId = brResolver.GetWorkingBranchIdWithBranchExpansionByPath(parentDir);

            CheckoutBranchChecker.CheckCheckoutBranchId(brId);

            DoCheckout(wkTreeOp, parentItemWkRev, brId, parentDir);

            // Locks are released before RemoveOnWk while the current changes tree still contains
            // the checked-out items under the path.
            UnlockItems(wkInfo, LockedCandidatesSearcher.GetCheckedOutItems(
                WorkspacePath.ClientToCM(path, wkInfo.ClientPath),
                wkTreeOp.GetCurrentChangesTree()));

            wkTreeOp.RemoveOnWk(path);
        }

        /// <summary>
        /// Resolves a client path to its loaded node, rejecting an empty path, a null workspace
        /// (ISNOT_WK) and a node or revision that cannot be found (CANT_LOCATE_REVISION_FOR_ITEM).
        /// </summary>
        private WorkspaceTreeNode CalculateLoadedRevisionFromPath(WorkspaceInfo wkInfo, string path)
        {
            CmAssert.CheckForEmptyStringParam(path);

            CmAssert.CheckCmNull(wkInfo,
                "ISNOT_WK", path);

            string itemName;
            string parentDir = WorkspacePath.GetWorkspaceItemDirectory(path, wkInfo.ClientPath, out itemName);

            WorkspaceTreeNode itemWkRev =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo).
                GetLoadedRevisionForItem(parentDir, itemName);

            CmAssert.CheckCmNull(itemWkRev,
                "CANT_LOCATE_REVISION_FOR_ITEM", path);

            CmAssert.CheckCmNull(itemWkRev.RevInfo,
                "CANT_LOCATE_REVISION_FOR_ITEM", path);

            return itemWkRev;
        }

        /// <summary>
        /// Moves an item between directories of the same mount. The source must be loaded, must not
        /// be an xlink, and both parent directories must be loaded and share a mount; both parents
        /// are then checked out on the branch of the source parent before the tree move.
        /// </summary>
        public void OpMove(
            string srcpath, string dstpath, OpMoveOptions options)
        {
            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(srcpath);
            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", srcpath);

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            WorkspaceTreeNode wkRevInfo = wkTree.GetLoadedRevisionForItem(srcpath);

            CmAssert.CheckCmNull(wkRevInfo,
                "CANT_LOCATE_REVISION_FOR_ITEM", srcpath);

            if (IsXlink(wkTree, srcpath))
            {
                throw new NotImplementedException(
                    "Xlinks cannot be moved");
            }

            // The normalized stored name becomes the source path on case-insensitive file systems,
            // so parents and the move use the spelling the tree holds.
            if (PathHelper.IsCaseInsensitiveFs())
            {
                // Use the normalized name since move might be case-insensitive for backwards compatibility
                //  (work folder would not be the same if using the parameter rename change)
                srcpath = wkRevInfo.Name;
            }

            string itemName;
            string srcparent = WorkspacePath.GetWorkspaceItemDirectory(
                srcpath, wkInfo.ClientPath, out itemName);

            string dstparent = WorkspacePath.GetWorkspaceItemDirectory(
                dstpath, wkInfo.ClientPath, out itemName);

            WorkspaceTreeNode srcParentRevInfo = wkTree.GetLoadedRevisionForItem(srcparent);

            WorkspaceTreeNode dstParentRevInfo = wkTree.GetLoadedRevisionForItem(dstparent);

            CmAssert.CheckCmNull(srcParentRevInfo,
                "CANT_LOCATE_REVISION_FOR_ITEM", srcparent);

            CmAssert.CheckCmNull(dstParentRevInfo,
                "CANT_LOCATE_REVISION_FOR_ITEM", dstparent);

            MountPointWithPath srcMountPoint = wkTree.GetMountPointFromCmPath(
                WorkspacePath.ClientToCM(srcparent, wkInfo.ClientPath));

            MountPointWithPath dstMountPoint = wkTree.GetMountPointFromCmPath(
                WorkspacePath.ClientToCM(dstparent, wkInfo.ClientPath));

            // Source and destination mounts are compared after resolving each parent's repository
            // path; a move across an xlink boundary throws
            // BOTH_DIRECTORIES_MUST_BE_ON_SAME_MOUNT_TO_MOVE.
            if (!srcMountPoint.Equals(dstMountPoint))
            {
                throw new CmClientException(
                    "BOTH_DIRECTORIES_MUST_BE_ON_SAME_MOUNT_TO_MOVE", srcpath, dstpath);
            }

            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

            if (!IsOptionEnabled(OpMoveOptions.SkipUnderModifiableXlinkCheck, options))
                wkTreeOp.CheckIsUnderModifiableXlink(srcparent);

            long brId = WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo).
                GetWorkingBranchIdWithBranchExpansionByPath(srcparent);

            CheckoutBranchChecker.CheckCheckoutBranchId(brId);

            // Both parents are checked out with the same branch id; when source and destination
            // parents are the same directory the second call does nothing because DoCheckout sees
            // it checked out.
            DoCheckout(wkTreeOp, srcParentRevInfo, brId, srcparent);

            DoCheckout(wkTreeOp, dstParentRevInfo, brId, dstparent);

            wkTreeOp.MoveOnWk(srcpath, dstpath);
        }

        /// <summary>
        /// Reads the internal node under the tree's reader lock and reports whether it is an xlink
        /// node; finally releases the lock even if the lookup throws.
        /// </summary>
        bool IsXlink(WorkspaceTree wkTree, string path)
        {
            wkTree.AcquireReaderLock();
            try
            {
                WorkspaceTreeNode wkNode = wkTree.UnsafeGetInternalNode(path);

                return XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode);
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Changes the revision type of a controlled file by path, then clears the workspace tree
        /// cache and the revision info cache of the node's repository so later reads reload the new
        /// type. A path outside any workspace is reported as a private item.
        /// </summary>
        public void OpChangeRevisionType(string path, EnumRevisionType revType)
        {
            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(path);

            if (wkInfo == null)
            {
                throw new CmException("CMD_ERROR_PRIVATE_ITEM", path);
            }

            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            WorkspaceTreeNode wkNode = wkTree.GetLoadedRevisionForItem(path);

            DoChangeRevisionType(wkInfo, wkNode, path, revType);

            WorkspaceTreeCache.CleanTrees();
            TreeRevisionInfoCacheFactory.ClearRepository(wkNode.RepSpec);
        }

        /// <summary>
        /// Same change identified by mount and item id; the node's own name is used as path, and no
        /// caches are cleared here.
        /// </summary>
        public void OpChangeRevisionType(
            WorkspaceInfo wkInfo, MountPointWithPath mount,
            long itemId, EnumRevisionType revType)
        {
            WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);
            WorkspaceTreeNode wkNode = wkTree.GetLoadedRevisionForItem(mount, itemId);

            DoChangeRevisionType(wkInfo, wkNode, wkNode.Name, revType);
        }

        /// <summary>
        /// Rejects a directory target type, a missing node (private item) and a node that is a
        /// directory, all before opening the transaction. Inside it, the server is updated first
        /// and then the workspace tree.
        /// </summary>
        void DoChangeRevisionType(WorkspaceInfo wkInfo,
            WorkspaceTreeNode wkNode, string path,
            EnumRevisionType revType)
        {
            if (revType == EnumRevisionType.enDirectory)
            {
                throw new CmException("CANT_SET_DIR_TYPE");
            }

            if (wkNode == null)
            {
                throw new CmException("CMD_ERROR_PRIVATE_ITEM", path);
            }

            if (wkNode.RevInfo.Type == EnumRevisionType.enDirectory)
            {
                throw new CmException("ISNOT_FILE", path);
            }

            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {

                // The server call is skipped only when the revision is checked out and its
                // ParentId is -1; for example CheckedOut true with ParentId 5, or CheckedOut
                // false, both reach the server.
                if (!wkNode.RevInfo.CheckedOut || wkNode.RevInfo.ParentId != -1)
                {
                    IItemHandler handler = CmConnection.Get().GetItemHandler(wkNode.RepSpec.Server);
                    handler.ChangeRevisionType(wkNode.RevInfo.RepId, wkNode.RevInfo.ItemId, revType);
                }

                wkTreeOp.ChangeRevisionTypeOnWk(path, revType);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Returns the source changeset id of each pending merge to checkin for the mount, in store
        /// order; no merges gives an empty array.
        /// </summary>
        public long[] GetPendingCsetsMergedToCheckin(WorkspaceInfo wkInfo, MountPoint mount)
        {
            PendingMergeLink[] merges = GetPendingMergesToCheckin(wkInfo, mount);

            long[] result = new long[merges.Length];

            for (int i = 0; i < merges.Length; i++)
            {
                result[i] = merges[i].SourceChangesetId;
            }

            return result;
        }

        /// <summary>
        /// A null list from the store is turned into an empty array so callers never receive null.
        /// </summary>
        public PendingMergeLink[] GetPendingMergesToCheckin(WorkspaceInfo wkInfo, MountPoint mount)
        {
            List<PendingMergeLink> merges =
                MergeDataStoreFactory.BuildMergesToCheckinStorer().GetMerges(wkInfo, mount);

            return merges == null ? new PendingMergeLink[0] : merges.ToArray();
        }

        public IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergesToCheckin(
            WorkspaceInfo wkInfo)
        {
            return MergesToCheckinDataStore.GetMerges(wkInfo);
        }

        public IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(
            WorkspaceInfo wkInfo)
        {
            return MergeDataStoreFactory.BuildMergeProgressStorer().GetInProgressMergeLinks(wkInfo);
        }

        public PendingMergeLink GetInProgressMergeLink(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            return MergeDataStoreFactory.BuildMergeProgressStorer().
                GetInProgressMergeLink(wkInfo, mount);
        }

        public bool IsIncomingChangesInProgress(
            WorkspaceInfo wkInfo)
        {
            return StoreIncomingChanges.Progress.IsInProgress(wkInfo);
        }

        /// <summary>
        /// True when at least one stored entry has a non-empty MergeChanges list; a missing list,
        /// an empty list or entries with null or empty changes all give false.
        /// </summary>
        public static bool HasWorkspaceMergeChanges(
            WorkspaceInfo wkInfo)
        {
            List<MergeChangesInfo> mergesChanges = MergesChangesDataStore.ReadMergeChangesInfoList(wkInfo);

            if (mergesChanges == null || mergesChanges.Count == 0)
                return false;

            foreach (MergeChangesInfo mergeChange in mergesChanges)
                if (mergeChange.MergeChanges != null && mergeChange.MergeChanges.Count > 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Combines pending merges to checkin with in-progress merge links per mount, appending
        /// each in-progress link after the pending ones. With pending A:[m1, m2] and in progress
        /// A:m3, B:m4, the result is A:[m1, m2, m3], B:[m4]. The dictionary returned by the store
        /// is the one modified and returned.
        /// </summary>
        public IDictionary<MountPoint, IList<PendingMergeLink>> GetAllPendingMergeLinks(
            WorkspaceInfo wkInfo)
        {
            IDictionary<MountPoint, IList<PendingMergeLink>> result =
                GetPendingMergesToCheckin(wkInfo);

            IDictionary<MountPoint, PendingMergeLink> inProgress =
                GetInProgressMergeLinks(wkInfo);

            foreach (MountPoint mount in inProgress.Keys)
            {
                PendingMergeLink mergeLink;
                if (!inProgress.TryGetValue(mount, out mergeLink))
                    continue;

                IList<PendingMergeLink> pendingMergeLinks;
                if (!result.TryGetValue(mount, out pendingMergeLinks))
                {
                    pendingMergeLinks = new List<PendingMergeLink>();
                    result.Add(mount, pendingMergeLinks);
                }

                pendingMergeLinks.Add(mergeLink);
            }

            return result;
        }

        /// <summary>
        /// Same combination for one mount: pending merges in store order, then the in-progress link
        /// if there is one.
        /// </summary>
        public List<PendingMergeLink> GetAllPendingMergeLinks(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            List<PendingMergeLink> result = new List<PendingMergeLink>();

            result.AddRange(GetPendingMergesToCheckin(wkInfo, mount));

            PendingMergeLink inProgress = MergeDataStoreFactory.BuildMergeProgressStorer().
                GetInProgressMergeLink(wkInfo, mount);

            if (inProgress != null)
                result.Add(inProgress);

            return result;
        }

        /// <summary>
        /// Switches the workspace's checkout branch through WorkspaceTreeHandler inside a
        /// WorkspaceTree transaction.
        /// </summary>
        public void UpdateCheckoutBranch(
            WorkspaceInfo wkInfo, BranchInfo targetBranch)
        {
            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeHandler.Get().UpdateCheckoutBranch(
                    wkInfo, targetBranch);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch (Exception)
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Creates an xlink at a path after checking the xlink rule, resolving and validating the
        /// working branch and checking that the repository is not loaded inside itself. The
        /// returned WkTriggerResult is created empty and is not filled by this method.
        /// </summary>
        public WkTriggerResult CreateXlink(string path, ClientXlink xlink, int itemFsProtection)
        {
            WkTriggerResult result = new WkTriggerResult();

            CmAssert.CheckForNullParams(xlink);

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(path);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", path);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

                wkTreeOp.CheckIsUnderModifiableXlink(path);

                long brId = WorkingBranchResolverProvider.
                    GetWorkingBranchResolver(wkInfo).
                    GetWorkingBranchIdWithBranchExpansionByPath(path);

                CheckoutBranchChecker.CheckCheckoutBranchId(brId);

                wkTreeOp.CheckRepositoryLoadedInsideItself(path, xlink);

                RepositoryInfo repositoryInfo = null;

                wkTreeOp.CreateXlink(path, xlink,
                    SelectorSolver.TreeSolver.GetXlinkedRootRevision(xlink, repositoryInfo),
                    itemFsProtection, brId);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Edits one xlink in its own transaction through DoEditXlink.
        /// </summary>
        public WkTriggerResult EditXlink(string path, ClientXlink xlink)
        {
            WkTriggerResult result = new WkTriggerResult();

            CmAssert.CheckForNullParams(xlink);

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(path);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", path);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

                DoEditXlink(path, xlink, wkTreeOp);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Edits xlinks paired by index, paths[i] with xlinks[i], in one transaction using the
        /// workspace of the first path; any failing edit rolls back all of them. An empty path list
        /// returns before the null checks.
        /// </summary>
        public WkTriggerResult EditXlinks(List<string> paths, List<ClientXlink> xlinks)
        {
            WkTriggerResult result = new WkTriggerResult();

            if (paths.Count == 0)
                return result;

            CmAssert.CheckForNullParams(paths, xlinks);

            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(paths[0]);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", paths[0]);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

                for (int i = 0; i < paths.Count; i++)
                {
                    DoEditXlink(paths[i], xlinks[i], wkTreeOp);
                }

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Updates the expansion rules of the xlink at the path and returns the updated xlink after
        /// the transaction commits; on failure the rollback runs and nothing is returned.
        /// </summary>
        public ClientXlink UpdateXlinkExpansionRules(
            string xlinkPath, IList<ExpansionRule> rules)
        {
            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(xlinkPath);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", xlinkPath);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

                ClientXlink result = wkTreeOp.UpdateXlinkExpansionRules(xlinkPath, rules);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);

                return result;
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }
        
        /// <summary>
        /// Applies new expansion rules to an xlink without recording a change, inside a
        /// WorkspaceTree transaction.
        /// </summary>
        public void UpdateExpansionRulesWithoutCreatingChange(
            string xlinkPath, IList<ExpansionRule> rules)
        {
            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(xlinkPath);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", xlinkPath);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperations(wkInfo);

                wkTreeOp.UpdateXlinkExpansionRulesWithoutCreatingChange(
                        xlinkPath, rules);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Updates stored timestamps of files whose content did not change, using the cached tree
        /// operations and a WorkspaceTree transaction.
        /// </summary>
        public void UpdateLocalTimestamps(
            WorkspaceInfo wkInfo,
            List<FileWithContentUnchangedAndTimestampModified> fileTimestamps)
        {
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperationsCache().Get(wkInfo);

            TransactionManager.Get().CreateWorkspaceTransaction(wkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                wkTreeOp.UpdateLocalTimestamps(fileTimestamps);

                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        /// <summary>
        /// Refuses to edit an xlink that has changes inside it, then checks that the new target
        /// does not load the repository inside itself, and only then applies the edit.
        /// </summary>
        void DoEditXlink(string path, ClientXlink xlink, WorkspaceTreeOperations wkTreeOp)
        {
            if (wkTreeOp.HasChangesInside(path))
                throw new CmException("CANNOT_EDIT_XLINK_WITH_CHANGES");

            wkTreeOp.CheckRepositoryLoadedInsideItself(path, xlink);

            wkTreeOp.EditXlink(path, xlink);
        }

        /// <summary>
        /// Runs the after-checkin trigger for the transaction on each server in turn. A trigger
        /// exception on one server is added to the result as a message and the loop continues; any
        /// other exception is wrapped as ERROR_TRIGGER_EXCEPTION for an after checkin trigger, so
        /// no trigger failure escapes.
        /// </summary>
        void ExecuteAfterCheckinTrigger(
            Guid trId, List<String> servers, WkTriggerResult result)
        {
            if (servers == null || servers.Count == 0)
                return;

            foreach (String server in servers)
            {
                try
                {
                    ITriggerHandler triggerHandler = CmConnection.Get().GetTriggerHandler(server);
                    triggerHandler.ExecuteAfterTrigger(trId);
                }
                catch (CmAfterTriggerException cmTriggerException)
                {
                    result.AddTriggerMsg(cmTriggerException);
                }
                catch (Exception e)
                {
                    CmAfterTriggerException cmTriggerException = new CmAfterTriggerException("ERROR_TRIGGER_EXCEPTION",
                                                                                              EnumTriggerEventType.after.ToString(),
                                                                                              EnumTriggerType.checkin.ToString(),
                                                                                              String.Empty,
                                                                                              e.Message);
                    result.AddTriggerMsg(cmTriggerException);
                }
            }
        }

        RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        /// <summary>
        /// Returns the caller's original conflict array and leaves the source holding a clone where
        /// each client writable-xlink conflict is replaced by its common form. A null source or
        /// conflict array returns null and changes nothing. The returned array must be handed to
        /// RestoreClientConflictsInfo after the server call.
        /// </summary>
        MergeConflictArray CleanClientConflictsInfo(MergeSource source)
        {
            if (source == null || source.PreviousSolvedConflicts == null)
                return null;

            MergeConflictArray result = source.PreviousSolvedConflicts;

            // The clone is modified instead of the original so the client objects survive and can
            // be put back afterwards.
            source.PreviousSolvedConflicts = source.PreviousSolvedConflicts.Clone();

            for (int i = 0; i < source.PreviousSolvedConflicts.Count; i++)
            {
                ClientWritableXlinkConflict clientConflict =
                    source.PreviousSolvedConflicts[i] as ClientWritableXlinkConflict;

                if (clientConflict == null)
                    continue;

                source.PreviousSolvedConflicts[i] = ClientWritableXlinkConflict.ConvertClientToCommon(clientConflict);
            }

            return result;
        }

        /// <summary>
        /// Puts the original conflicts back on the source, converts each result writable-xlink
        /// conflict to client form and, when one equals a conflict the client had already resolved,
        /// uses the client's instance in that slot. Resolved client conflicts matched by none of
        /// the results are appended, so for resolved [X1, X2] and results [X1'] equal to X1 the
        /// list ends as [X1, X2].
        /// </summary>
        void RestoreClientConflictsInfo(
            MergeSource mergeSource, MergeResult result,
            MergeConflictArray originalResolvedConflicts)
        {
            mergeSource.PreviousSolvedConflicts = originalResolvedConflicts;

            if (result == null || result.ResultConflicts == null)
                return;

            List<MergeConflict> clientConflicts =
                GetResolvedWritableConflicts(originalResolvedConflicts);

            for (int i = 0; i < result.ResultConflicts.WritableXlinkConflicts.Count; i++)
            {
                WritableXlinkConflict resultConflict =
                    result.ResultConflicts.WritableXlinkConflicts[i] as WritableXlinkConflict;

                resultConflict = ClientWritableXlinkConflict.ConvertCommonToClient(resultConflict);
                result.ResultConflicts.WritableXlinkConflicts[i] = resultConflict;

                // The inner loop runs backwards so RemoveAt does not shift entries that have not
                // been checked yet.
                for (int j = clientConflicts.Count - 1; j >= 0; j--)
                {
                    WritableXlinkConflict clientConflict =
                        clientConflicts[j] as WritableXlinkConflict;

                    if (!resultConflict.Equals(clientConflict))
                        continue;

                    result.ResultConflicts.WritableXlinkConflicts[i] = clientConflict;
                    clientConflicts.RemoveAt(j);
                }
            }

            foreach (ClientWritableXlinkConflict conflict in clientConflicts)
            {
                result.ResultConflicts.WritableXlinkConflicts.Add(conflict);
            }
        }

        /// <summary>
        /// Picks out the client writable-xlink conflicts from the resolved list; a null or empty
        /// list gives an empty result.
        /// </summary>
        List<MergeConflict> GetResolvedWritableConflicts(MergeConflictArray resolvedConflicts)
        {
            List<MergeConflict> result = new List<MergeConflict>();

            if (resolvedConflicts == null || resolvedConflicts.Count == 0)
                return result;

            foreach (MergeConflict conflict in resolvedConflicts)
            {
                if (!(conflict is ClientWritableXlinkConflict))
                    continue;

                result.Add(conflict);
            }

            return result;
        }

        /// <summary>
        /// Releases edit locks for the checked-out nodes found under a path before it is removed.
        /// </summary>
        void UnlockItems(WorkspaceInfo wkInfo, IList<TreeChangedNode> checkouts)
        {
            EditLocks locks = new EditLocks(wkInfo);
            locks.UnlockItems(checkouts);
        }

        /// <summary>
        /// Releases locks for items that were checked out before a checkin, passing the mount,
        /// branch and new workspace nodes so EditLocks can match the checked-in revisions.
        /// </summary>
        void UnlockItemsAfterCheckin(
            WorkspaceInfo wkInfo,
            MountPointWithPath mountPoint, BranchInfo branch,
            List<Client.Commands.Tree.TreeChangedNode> serverCheckouts, WorkspaceTreeNode[] ciNodes)
        {
            EditLocks locks = new EditLocks(wkInfo);
            locks.UnlockItemsAfterCheckin(mountPoint, branch, serverCheckouts, ciNodes);
        }

        void LockCheckedOutItems(WorkspaceInfo wkInfo, string[] paths)
        {
            ItemsLocker operationLocker = new ItemsLocker(wkInfo);
            operationLocker.LockCheckedoutItems(paths);
        }

        /// <summary>
        /// Matches only the UNEXPECTED_ERROR key and only when a file conflict was among the
        /// previously solved conflicts.
        /// </summary>
        static bool IsNotSupportedMergeToError(string keyMessage, MergeConflictArray previousSolvedConflicts)
        {
            return keyMessage == "UNEXPECTED_ERROR" && IsThereAnyFileConflict(previousSolvedConflicts);
        }

        static bool IsThereAnyFileConflict(MergeConflictArray solvedConflicts)
        {
            foreach (MergeConflict conflict in solvedConflicts)
            {
                if (conflict is FileConflict)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A flag test: true only when every bit of option is set in options. With options
        /// IgnoreFailed plus SkipUnderModifiableXlinkCheck, asking for IgnoreFailed gives true; an
        /// option value of zero always gives true.
        /// </summary>
        static bool IsOptionEnabled(OpAddOptions option, OpAddOptions options)
        {
            return (option & options) == option;
        }

        static bool IsOptionEnabled(OpCheckoutOptions option, OpCheckoutOptions options)
        {
            return (option & options) == option;
        }

        static bool IsOptionEnabled(OpRemoveOptions option, OpRemoveOptions options)
        {
            return (option & options) == option;
        }

        static bool IsOptionEnabled(OpMoveOptions option, OpMoveOptions options)
        {
            return (option & options) == option;
        }

        /// <summary>
        /// Shared loggers: timing goes to Performance, merge memory usage to Merge, checkin
        /// rollback and restore failures to Checkin.
        /// </summary>
        static readonly ILog mPerfLog = LogManager.GetLogger("Performance");
        static readonly ILog mMergeLog = LogManager.GetLogger("Merge");
        static readonly ILog mCheckinLog = LogManager.GetLogger("Checkin");

        /// <summary>
        /// Holds the lazily created instance returned by Get.
        /// </summary>
        static OperationsHandler mInstance = null;
    }
}
