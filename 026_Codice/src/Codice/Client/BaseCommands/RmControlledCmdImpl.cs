/*
 * Removes version-controlled items from one or more workspaces, and optionally from disk. Delete
 * groups the input paths by workspace and runs DeleteFromWorkspace on each group, while
 * DeleteSingleItem runs the same pipeline for one path. Inside a main workspace transaction the
 * pipeline looks up tree nodes, drops cloaked paths, checks out parents, removes or unloads the
 * items, and on dynamic workspaces requests the private content; a soft failure at any step
 * shrinks the shared path list. Disk deletion runs only after commit, and the DeleteModifiers
 * flags decide whether failures throw or become ItemError entries.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
    public class RmControlledCmdImpl : CmdImpl
    {
        public RmControlledCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Workspace results come first, in dictionary key order, followed by the paths that belong
        /// to no workspace. Without DontThrowOnError, the first path outside a workspace throws
        /// from IndexPathsByWorkspace before any deletion starts.
        /// </summary>
        public static List<ItemError> Delete(
            string[] paths, DeleteModifiers options)
        {
            List<ItemError> result = new List<ItemError>();

            List<ItemError> erroredPaths;

            Dictionary<WorkspaceInfo, List<string>> indexedPaths =
                IndexPathsByWorkspace(paths, options,
                    CmConnection.Get().GetWorkspaceHandler(), out erroredPaths);

            foreach (WorkspaceInfo wkInfo in indexedPaths.Keys)
            {
                result.AddRange(DeleteFromWorkspace(wkInfo, indexedPaths[wkInfo], options));
            }

            result.AddRange(erroredPaths);
            return result;
        }

        /// <summary>
        /// Runs the same steps as DeleteFromWorkspace for a single path and reports through
        /// bIsItemRemovedFromDisk instead of an error list. The soft errors gathered in
        /// erroredPaths only serve to shrink resultPaths; the caller sees them only as a false
        /// flag.
        /// </summary>
        public static void DeleteSingleItem(
            string path, DeleteModifiers options,
            out bool bIsItemRemovedFromDisk)
        {
            // The path resolved by Platform.GetSymLinkPath is used both for the workspace lookup
            // and for the final disk deletion.
            string itemWkPath = Platform.GetSymLinkPath(path);

            WorkspaceInfo wkInfo =
                CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(itemWkPath);

            if (wkInfo == null)
                throw new CmException("ISNOT_WK", itemWkPath);

            List<WorkspaceTreeNode> resultWkNodes;

            ITransactionManager transactionManager = TransactionManager.Get();
            // Only the call that creates the main transaction commits it or rolls it back. When a
            // caller already owns one, every exit here leaves it open for that caller to finish.
            bool isMainTransaction = transactionManager.ExistsMainWorkspaceTransaction(wkInfo);

            if (!isMainTransaction)
                transactionManager.CreateMainWorkspaceTransaction(
                    wkInfo, LockingOperationType.Delete);

            try
            {
                List<string> resultPaths;

                List<ItemError> erroredPaths;
                GetWorkspaceNodes(
                    wkInfo, new List<string> { itemWkPath }, options,
                    out resultWkNodes, out resultPaths, out erroredPaths);

                // An empty list here means no tree node was found, which can only happen with
                // DontThrowOnError set; in that case the flag is reported as true.
                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    bIsItemRemovedFromDisk = true;
                    return;
                }

                List<ItemError> cloakedItems;

                if (!ContainsOption(options, DeleteModifiers.SkipCloakedCheck))
                {
                    FilterCloaked(wkInfo, resultPaths, options, out cloakedItems);
                    erroredPaths.AddRange(cloakedItems);
                }

                // Filtering cloaked paths can empty the list; each early exit like this one rolls
                // back a transaction owned by this call and reports the item as not removed.
                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    bIsItemRemovedFromDisk = false;
                    return;
                }

                List<ItemError> checkoutErros;

                if (ContainsOption(options, DeleteModifiers.CheckOutParent))
                {
                    CheckoutParents(resultPaths, options, out checkoutErros);
                    erroredPaths.AddRange(checkoutErros);
                }

                // A failed after-trigger on checkout with DontThrowOnError set clears resultPaths,
                // which ends up here.
                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    bIsItemRemovedFromDisk = false;
                    return;
                }

                List<ItemError> deleteErroredPaths;
                DeleteInWorkspace(resultPaths, options, out deleteErroredPaths);
                erroredPaths.AddRange(deleteErroredPaths);

                // RemoveItemsFromWorkspace or UnloadItemsFromWorkspace drops the path on a soft
                // failure, and that empties the list.
                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    bIsItemRemovedFromDisk = false;
                    return;
                }

                // Without DeleteOnDisk on a dynamic workspace, the private content of the removed
                // items is requested and waited for while the transaction is still open.
                if (!ContainsOption(options, DeleteModifiers.DeleteOnDisk))
                {
                    if (IsDynamicWorkspace.Check(wkInfo))
                    {
                        DownloadPrivateContentForDynamicWorkspaces(wkInfo, resultPaths);
                    }
                }

                if (!isMainTransaction)
                    transactionManager.CommitMainWorkspaceTransaction(wkInfo);
            }
            catch
            {
                // Any exception rolls back a transaction created by this call and is rethrown
                // unchanged.
                if (!isMainTransaction)
                    transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                throw;
            }

            // This runs after commit and outside the try, so a disk failure below does not undo
            // the workspace change.
            if (!ContainsOption(options, DeleteModifiers.DeleteOnDisk))
            {
                bIsItemRemovedFromDisk = true;
                return;
            }

            // Only one path was queried, so index 0 is its node; resultPaths still holding it is
            // what let execution reach here.
            WorkspaceTreeNode wkNode = resultWkNodes[0];

            // The result is false when PreserveChanged kept a modified file; for a directory it is
            // whatever DeleteControlledDirectoryRecursively returns.
            bIsItemRemovedFromDisk = DeleteOnDisk(
                itemWkPath,
                IsDirectory(itemWkPath, wkNode),
                wkNode,
                ContainsOption(options, DeleteModifiers.PreserveChanged));
        }

        /// <summary>
        /// The result has one ItemError per path: paths that were removed get a null exception and
        /// come first, and paths dropped along the way follow with their failure. For example,
        /// paths a, b and c with b cloaked and DontThrowOnError set give [a:null, c:null,
        /// b:cloaked].
        /// </summary>
        internal static List<ItemError> DeleteFromWorkspace(
            WorkspaceInfo wkInfo, List<string> itemPaths, DeleteModifiers options)
        {
            List<ItemError> result = new List<ItemError>();

            List<string> resultPaths;

            List<WorkspaceTreeNode> resultWkNodes;

            List<string> nodePaths;

            ITransactionManager transactionManager = TransactionManager.Get();
            bool isMainTransaction = transactionManager.ExistsMainWorkspaceTransaction(wkInfo);

            if (!isMainTransaction)
                transactionManager.CreateMainWorkspaceTransaction(
                    wkInfo, LockingOperationType.Delete);

            try
            {
                List<ItemError> erroredPaths;
                GetWorkspaceNodes(
                    wkInfo, itemPaths, options,
                    out resultWkNodes, out resultPaths, out erroredPaths);

                // This snapshot is taken before the filters remove entries from resultPaths.
                // resultWkNodes is never trimmed, so the snapshot is what matches the surviving
                // paths back to their nodes later.
                nodePaths = new List<string>(resultPaths);

                result.AddRange(erroredPaths);

                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    return result;
                }

                List<ItemError> cloakedItems;

                if (!ContainsOption(options, DeleteModifiers.SkipCloakedCheck))
                {
                    FilterCloaked(wkInfo, resultPaths, options, out cloakedItems);
                    result.AddRange(cloakedItems);
                    if (resultPaths.Count == 0)
                    {
                        if (!isMainTransaction)
                            transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                        return result;
                    }
                }

                List<ItemError> checkoutErrors;

                if (ContainsOption(options, DeleteModifiers.CheckOutParent))
                {
                    CheckoutParents(resultPaths, options, out checkoutErrors);
                    result.AddRange(checkoutErrors);

                    if (resultPaths.Count == 0)
                    {
                        if (!isMainTransaction)
                            transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                        return result;
                    }
                }

                List<ItemError> deleteErroredPaths;
                DeleteInWorkspace(resultPaths, options, out deleteErroredPaths);
                result.AddRange(deleteErroredPaths);

                if (resultPaths.Count == 0)
                {
                    if (!isMainTransaction)
                        transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                    return result;
                }

                if (!ContainsOption(options, DeleteModifiers.DeleteOnDisk))
                {
                    if (IsDynamicWorkspace.Check(wkInfo))
                    {
                        DownloadPrivateContentForDynamicWorkspaces(wkInfo, resultPaths);
                    }
                }

                if (!isMainTransaction)
                    transactionManager.CommitMainWorkspaceTransaction(wkInfo);
            }
            catch
            {
                if (!isMainTransaction)
                    transactionManager.RollbackMainWorkspaceTransaction(wkInfo);

                throw;
            }

            // Rebuilds a node list parallel to the surviving paths by looking up each path's
            // original position, because DeleteItemsOnDisk indexes both lists with the same i.
            if (ContainsOption(options, DeleteModifiers.DeleteOnDisk))
            {
                List<WorkspaceTreeNode> diskWkNodes = new List<WorkspaceTreeNode>(resultPaths.Count);
                foreach (string path in resultPaths)
                    diskWkNodes.Add(resultWkNodes[nodePaths.IndexOf(path)]);

                List<ItemError> erroredPaths;
                DeleteItemsOnDisk(resultPaths, diskWkNodes, options, out erroredPaths);
                result.AddRange(erroredPaths);
            }

            // Paths still in resultPaths after disk deletion are the successes; they are listed
            // first with a null exception, and the accumulated failures are appended after them.
            List<ItemError> partialResult = result;
            result = PathListToItemErrorList(resultPaths, null);
            result.AddRange(partialResult);
            return result;
        }

        /// <summary>
        /// Returns true when the item is gone or was never on disk, and false when PreserveChanged
        /// kept a changed file. Symlinks are tested first, so the link itself is removed whatever
        /// bIsDirectory says.
        /// </summary>
        internal static bool DeleteOnDisk(
            string path, bool bIsDirectory, WorkspaceTreeNode node, bool bPreserveChangedFiles)
        {
            if (Platform.IsSymlink(path))
            {
                BaseServices.Symlink.Delete(path);
                return true;
            }

            if (!bIsDirectory)
            {
                if (!File.Exists(path))
                    return true; // item already deleted on disk

                // ChangedFileChecker compares the file against node.LocalInfo. A changed file is
                // left in place, and the method reports false without throwing.
                if (bPreserveChangedFiles &&
                    ChangedFileChecker.IsChanged(node.LocalInfo, path, true))
                {
                    return false;
                }

                BaseServices.DeleteFile(path);
                return true;
            }

            return BaseServices.DeleteControlledDirectoryRecursively(
                node, bPreserveChangedFiles);
        }

        /// <summary>
        /// Groups the paths by owning workspace, keeping the input order within each group. The
        /// previous lookup is cached, so consecutive paths under the same client path need no new
        /// workspace query.
        /// </summary>
        static Dictionary<WorkspaceInfo, List<string>> IndexPathsByWorkspace(
            string[] paths, DeleteModifiers flags, IWorkspaceHandler workspaceHandler,
            out List<ItemError> notInWorkspacePaths)
        {
            bool bThrowOnError = !ContainsOption(
                flags, DeleteModifiers.DontThrowOnError);

            Dictionary<WorkspaceInfo, List<string>> cmPathsByWkInfo =
                new Dictionary<WorkspaceInfo, List<string>>();

            notInWorkspacePaths = new List<ItemError>();

            WorkspaceInfo lastWkInfo = null;
            string lastWkClientPath = string.Empty;
            StringComparison pathComparison = PathHelper.GetPathComparison();

            foreach (string p in paths)
            {
                string itemPath = Platform.GetSymLinkPath(p);

                // For example, once a path in a workspace rooted at C:\wk has been resolved,
                // C:\wk\src\a.cs reuses that WorkspaceInfo without asking the handler. The prefix
                // test uses the platform's path comparison.
                WorkspaceInfo wkInfo =
                    lastWkInfo != null && itemPath.StartsWith(
                        lastWkClientPath, pathComparison) ?
                    lastWkInfo : workspaceHandler.GetWorkspaceFromPath(itemPath);

                // A path outside any workspace throws unless DontThrowOnError is set; in that case
                // it is recorded and skipped, and the cache is left unchanged.
                if (wkInfo == null)
                {
                    CmException exception = new CmException("ISNOT_WK", itemPath);

                    if (bThrowOnError)
                        throw exception;

                    notInWorkspacePaths.Add(
                        new ItemError(itemPath, exception));

                    continue;
                }

                List<string> cmPaths;

                if (!cmPathsByWkInfo.TryGetValue(wkInfo, out cmPaths))
                {
                    cmPaths = new List<string>();
                    cmPathsByWkInfo.Add(wkInfo, cmPaths);
                }

                cmPaths.Add(itemPath);

                // The cached client path is recomputed only when the workspace instance changes.
                if (ReferenceEquals(wkInfo, lastWkInfo))
                    continue;

                lastWkInfo = wkInfo;
                lastWkClientPath = PathHelper.GetPathWithSlash(
                    lastWkInfo.ClientPath, Path.DirectorySeparatorChar);
            }

            return cmPathsByWkInfo;
        }

        /// <summary>
        /// DontCreateChanges selects unloading each item instead of recording a remove operation.
        /// Both variants drop failed paths from the list they are given.
        /// </summary>
        static void DeleteInWorkspace(
            List<string> paths, DeleteModifiers modifiers, out List<ItemError> erroredPaths)
        {
            bool bDontThrowOnError = ContainsOption(
                modifiers, DeleteModifiers.DontThrowOnError);

            if (!ContainsOption(modifiers, DeleteModifiers.DontCreateChanges))
            {
                RemoveItemsFromWorkspace(paths, bDontThrowOnError, out erroredPaths);
                return;
            }

            UnloadItemsFromWorkspace(paths, bDontThrowOnError, out erroredPaths);
        }

        /// <summary>
        /// All paths go to a single OpRemove call, so a failure is attributed to every path and the
        /// list is emptied, which ends the caller's pipeline for this batch.
        /// </summary>
        static void RemoveItemsFromWorkspace(
            List<string> paths, bool dontThrowOnError, out List<ItemError> erroredPaths)
        {
            erroredPaths = new List<ItemError>();

            IOperationsHandler localOperations = CmConnection.Get().GetOperationsHandler();

            try
            {
                localOperations.OpRemove(
                    paths.ToArray(),
                    OpRemoveOptions.None);
            }
            catch (Exception e)
            {
                if (!dontThrowOnError)
                    throw;

                erroredPaths.AddRange(PathListToItemErrorList(paths, e));
                paths.Clear();
            }
        }

        /// <summary>
        /// Unloads items one at a time, so only the failing paths are dropped. Iterating backwards
        /// keeps RemoveAt from shifting entries not yet visited, and the final Reverse restores
        /// input order in the errors.
        /// </summary>
        static void UnloadItemsFromWorkspace(
            List<string> paths, bool dontThrowOnError, out List<ItemError> erroredPaths)
        {
            erroredPaths = new List<ItemError>();

            IOperationsHandler localOperations = CmConnection.Get().GetOperationsHandler();

            for (int i = paths.Count - 1; i >= 0; i--)
            {
                string path = paths[i];
                try
                {
                    localOperations.OpUnloadItem(path);
                }
                catch (Exception e)
                {
                    if (!dontThrowOnError)
                        throw;

                    paths.RemoveAt(i);
                    erroredPaths.Add(new ItemError(path, e));
                }
            }

            erroredPaths.Reverse();
        }

        /// <summary>
        /// wkNodes must be parallel to paths. Only paths is trimmed on failure, which does not
        /// disturb the loop because it only moves to lower indices. The boolean from DeleteOnDisk
        /// is not used here; only exceptions remove a path.
        /// </summary>
        static void DeleteItemsOnDisk(
            List<string> paths, List<WorkspaceTreeNode> wkNodes,
            DeleteModifiers options, out List<ItemError> erroredPaths)
        {
            bool bThrowOnError = !ContainsOption(
                options, DeleteModifiers.DontThrowOnError);

            erroredPaths = new List<ItemError>();

            for (int i = paths.Count - 1; i >= 0; i--)
            {
                string path = paths[i];
                WorkspaceTreeNode wkNode = wkNodes[i];
                try
                {
                    DeleteOnDisk(
                        path,
                        IsDirectory(path, wkNode),
                        wkNode,
                        ContainsOption(options, DeleteModifiers.PreserveChanged));
                }
                catch (Exception e)
                {
                    if (bThrowOnError)
                        throw;

                    paths.RemoveAt(i);
                    erroredPaths.Add(new ItemError(path, e));
                }
            }

            erroredPaths.Reverse();
        }

        /// <summary>
        /// Checks the tree first, then the revision type, then the disk. A controlled directory
        /// already missing from disk therefore still counts as a directory when its revision says
        /// so.
        /// </summary>
        static bool IsDirectory(string path, WorkspaceTreeNode wkNode)
        {
            if (wkNode.HasChildren)
                return true;

            if (wkNode.RevInfo != null)
                return wkNode.RevInfo.Type == EnumRevisionType.enDirectory;

            return Directory.Exists(path);
        }

        /// <summary>
        /// Fills resultWkNodes and resultPaths in lockstep, so index i in one matches index i in
        /// the other. A path with no tree node throws ISNOT_WK, or with DontThrowOnError is
        /// reported in privatePaths.
        /// </summary>
        static void GetWorkspaceNodes(
            WorkspaceInfo wkInfo, List<string> paths,
            DeleteModifiers options,
            out List<WorkspaceTreeNode> resultWkNodes,
            out List<string> resultPaths,
            out List<ItemError> privatePaths)
        {
            resultWkNodes = new List<WorkspaceTreeNode>();
            resultPaths = new List<string>();
            privatePaths = new List<ItemError>();

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            bool bThrowOnError = !ContainsOption(
                options, DeleteModifiers.DontThrowOnError);

            foreach (string path in paths)
            {
                WorkspaceTreeNode wkTreeNode = wkTreeHandler.GetWorkspaceTree(
                    wkInfo, path, true);

                if (wkTreeNode == null)
                {
                    CmException exception = new CmException("ISNOT_WK", path);

                    if (bThrowOnError)
                        throw exception;

                    privatePaths.Add(new ItemError(path, exception));
                    continue;
                }

                resultWkNodes.Add(wkTreeNode);
                resultPaths.Add(path);
            }
        }

        /// <summary>
        /// The dictionary keys act as a set of parent folders, so paths a/x and a/y cause a single
        /// checkout of a. Only a failed after-trigger counts as an error; then every path is
        /// reported with that exception and the list is emptied.
        /// </summary>
        static void CheckoutParents(
            List<string> paths,
            DeleteModifiers options,
            out List<ItemError> pathsWithErrors)
        {
            Dictionary<string, object> parentPaths =
                new Dictionary<string, object>();

            foreach (string path in paths)
                parentPaths[
                    PathHelper.GetParentPath(path, Path.DirectorySeparatorChar)] = null;

            IOperationsHandler localOperations = CmConnection.Get().GetOperationsHandler();

            WkCheckoutResult checkoutResult = localOperations.OpCheckout(
                new List<string>(parentPaths.Keys).ToArray(),
                OpCheckoutOptions.None);

            if (!checkoutResult.HasTriggerFailed)
            {
                pathsWithErrors = new List<ItemError>(0);
                return;
            }

            if (!ContainsOption(options, DeleteModifiers.DontThrowOnError))
                throw checkoutResult.AfterTriggerException;

            pathsWithErrors = PathListToItemErrorList(
                paths, checkoutResult.AfterTriggerException);

            paths.Clear();
        }

        /// <summary>
        /// Walks backwards so that RemoveAt keeps unvisited indices valid. With throwing enabled,
        /// the first cloaked path found from the end raises CLOAKED_CANNOT_BE_DELETED. The final
        /// Reverse restores input order.
        /// </summary>
        static void FilterCloaked(
            WorkspaceInfo wkInfo,
            List<string> pathsToCheck,
            DeleteModifiers options,
            out List<ItemError> cloakedItems)
        {
            cloakedItems = new List<ItemError>();

            WkCloakedFilesFilter cloakedFilter = WkCloakedFilesFilter.CreateForWorkspace(
                Config.GlobalConfig.Instance,
                wkInfo.ClientPath,
                true);

            bool bThrowOnError =
                !ContainsOption(options, DeleteModifiers.DontThrowOnError);

            for (int i = pathsToCheck.Count - 1; i >= 0; i--)
            {
                string path = pathsToCheck[i];

                if (!cloakedFilter.IsCloaked(path))
                    continue;

                CmClientException exception =
                    new CmClientException("CLOAKED_CANNOT_BE_DELETED", path);

                if (bThrowOnError)
                    throw exception;

                cloakedItems.Add(new ItemError(path, exception));

                pathsToCheck.RemoveAt(i);
            }
            cloakedItems.Reverse();
        }

        /// <summary>
        /// True only when every bit of option is set in options; passing a combination of two flags
        /// requires both to be set.
        /// </summary>
        static bool ContainsOption(DeleteModifiers options, DeleteModifiers option)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// Writes a request for all the paths, then polls every 500 ms until the file is
        /// emptied, with no timeout.
        /// </summary>
        static void DownloadPrivateContentForDynamicWorkspaces(
            WorkspaceInfo wkInfo, List<string> pathsToDelete)
        {
            // The request file is opened with FileMode.Open, so it must already exist. Paths are
            // converted with WorkspacePath.ClientToCM against the workspace client path before
            // they are written.
            string downloadFilesFullPath = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, "vfs_download_files");

            List<string> cmPaths = new List<string>(pathsToDelete.Count);
            foreach (string path in pathsToDelete)
                cmPaths.Add(WorkspacePath.ClientToCM(path, wkInfo.ClientPath));

            using (FileStream fs = new FileStream(downloadFilesFullPath, FileMode.Open, FileAccess.ReadWrite))
            {
                SerializeDownloadFilesRequest.Serialize(fs, cmPaths);
            }

            // The file length dropping to zero is the only completion signal.
            while (true)
            {
                FileInfo fileInfo = new FileInfo(downloadFilesFullPath);

                if (fileInfo.Length == 0)
                    break;

                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// A null error marks success in the lists returned by DeleteFromWorkspace.
        /// </summary>
        static List<ItemError> PathListToItemErrorList(List<string> paths, Exception error)
        {
            List<ItemError> resultPaths = new List<ItemError>(paths.Count);
            foreach (string p in paths)
                resultPaths.Add(new ItemError(p, error));
            return resultPaths;
        }
    }
}
