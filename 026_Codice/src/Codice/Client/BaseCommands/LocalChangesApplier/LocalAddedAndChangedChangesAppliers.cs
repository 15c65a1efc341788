/*
 * Applies added and changed differences to a workspace through the connection's operations
 * handler. Added differences are linked into trees by item id, so each tree's root is added
 * explicitly, after the directories holding those roots are checked out. Changed differences are
 * resolved to workspace paths and checked out between the before and after checkout triggers. The
 * outcome goes back through the caller's error list and item-id dictionaries. Both appliers skip
 * the modifiable-xlink check, and skip locks on checkout, when built for temporary changes to
 * undo.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    internal class LocalAddedChangesApplier
    {
        /// <summary>
        /// Options are widened only for temporary changes to undo: adds then skip the
        /// modifiable-xlink check, and the checkouts of parent directories also skip locks.
        /// </summary>
        internal LocalAddedChangesApplier(bool bAreTmpChangesToUndo)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();

            if (!bAreTmpChangesToUndo)
                return;

            mAddOptions |= OpAddOptions.SkipUnderModifiableXlinkCheck;

            mCoOptions |= OpCheckoutOptions.SkipLock |
                OpCheckoutOptions.SkipUnderModifiableXlinkCheck;
        }

        /// <summary>
        /// Does nothing for an empty list; otherwise the directories that will receive the new
        /// roots are checked out before the roots, with their nested children, are added.
        /// </summary>
        internal void ApplyAdded(
            string wkPath,
            List<Difference> added,
            MergePathResolver pathResolver)
        {
            if (added.Count == 0)
                return;

            List<AddInfo> treesToAdd = BuildTreesToAdd(wkPath, added, pathResolver);

            string[] parentsToCheckout = GetParentsToCheckout(treesToAdd);

            mOpHandler.OpCheckout(parentsToCheckout, mCoOptions);

            mOpHandler.AddItem(treesToAdd, mAddOptions);
        }

        /// <summary>
        /// Collects the directory of each root's workspace path; the dictionary keys drop
        /// duplicates, so two roots under the same directory yield a single checkout path.
        /// </summary>
        static string[] GetParentsToCheckout(List<AddInfo> treesToAdd)
        {
            Dictionary<string, object> allParentsToCheckout = new Dictionary<string, object>();

            foreach (AddInfo addInfo in treesToAdd)
                allParentsToCheckout[Path.GetDirectoryName(addInfo.Name)] = null;

            return new List<string>(allParentsToCheckout.Keys).ToArray();
        }

        /// <summary>
        /// Works in two passes so the parent lookup sees every added item whatever the list order.
        /// Example: directory a (item 1) and file a/f (item 2, parent 1) give one root, a, holding
        /// f; only a gets its name replaced by the resolved workspace path.
        /// </summary>
        static List<AddInfo> BuildTreesToAdd(
            string wkPath,
            List<Difference> added,
            MergePathResolver pathResolver)
        {
            Dictionary<long, AddInfo> addedInfoList = new Dictionary<long, AddInfo>(added.Count);
            AddInfoBuilder addInfoBuilder = new AddInfoBuilder();

            foreach (Difference add in added)
            {
                Difference difference = add;
                addedInfoList[difference.RevInfo.ItemId] =
                    BuildAddInfo(difference, wkPath, pathResolver, addInfoBuilder);
            }

            List<AddInfo> treesToAdd = new List<AddInfo>();
            foreach (Difference add in added)
            {
                Difference difference = add;
                AddInfo addInfo = addedInfoList[difference.RevInfo.ItemId];

                AddInfo parent;
                // A difference whose parent is also being added becomes a child of that parent and
                // is added with it, not on its own.
                if (addedInfoList.TryGetValue(difference.ParentItemId, out parent))
                {
                    parent.Add(addInfo);
                    continue;
                }

                // Roots are renamed to the resolver's path for the difference; the AddInfo was
                // first built from the difference's own path.
                string wkDifferencePath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkPath, pathResolver.GetDifferencePath(difference), Path.DirectorySeparatorChar);

                addInfo.Name = wkDifferencePath;
                treesToAdd.Add(addInfo);
            }

            return treesToAdd;
        }

        static AddInfo BuildAddInfo(
            Difference add,
            string wkPath,
            MergePathResolver pathResolver,
            AddInfoBuilder addInfoBuilder)
        {
            AddInfo result = addInfoBuilder.CreateAddInfo(
                WorkspacePath.GetWorkspacePathFromCmPath(
                    wkPath,
                    add.Path,
                    Path.DirectorySeparatorChar),
                MergePathOperations.GetName(add.Path),
                add.ItemFSProtection,
                add.RevInfo.Type == EnumRevisionType.enDirectory,
                add.RevInfo.Type == EnumRevisionType.enSymLink,
                true);

            // The difference's revision info is reused, with its type replaced by the builder's
            // initial revision type for the new item.
            result.RevInfo = add.RevInfo;
            result.RevInfo.Type = result.InitialRevisionType;

            return result;
        }

        readonly IOperationsHandler mOpHandler;

        readonly OpAddOptions mAddOptions = OpAddOptions.None;
        readonly OpCheckoutOptions mCoOptions = OpCheckoutOptions.None;
    }

    internal class LocalChangedChangesApplier
    {
        /// <summary>
        /// TmChangesToUndo skips locks, the modifiable-xlink check and both checkout triggers;
        /// IgnoreFailedCOs only adds the IgnoreFailed checkout option.
        /// </summary>
        internal LocalChangedChangesApplier(LocalChangesApplierMode mode)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();

            if (mode == LocalChangesApplierMode.TmChangesToUndo)
            {
                mCoOptions |= OpCheckoutOptions.SkipLock |
                    OpCheckoutOptions.SkipUnderModifiableXlinkCheck;

                bSkipTriggersExecution = true;
            }

            if (mode == LocalChangesApplierMode.IgnoreFailedCOs)
                mCoOptions |= OpCheckoutOptions.IgnoreFailed;
        }

        /// <summary>
        /// Fills checkedoutFiles with the item ids of checked-out files. Only when checkout skipped
        /// errors does it append them to ignoredErrors and record in failedCoItemIds each changed
        /// item that no checked-out node matches.
        /// </summary>
        internal void ApplyChanged(
            string wkPath,
            List<Difference> changed,
            List<ItemError> ignoredErrors,
            Dictionary<long, object> failedCoItemIds,
            Dictionary<long, object> checkedoutFiles,
            MergePathResolver pathResolver)
        {
            if (changed.Count == 0)
                return;

            string[] pathsToCheckout = GetPathsToCheckout(wkPath, changed, pathResolver);

            // The before-trigger receives every requested path, whereas the after-trigger gets
            // only the names of nodes actually checked out.
            if (!bSkipTriggersExecution)
            {
                TriggerManager.RunCheckOutTriggers(
                    EnumTriggerType.clientcheckout, EnumTriggerEventType.before,
                    string.Empty, pathsToCheckout);
            }

            WkCheckoutResult result = CheckoutCmdImpl.RunCheckout(
                pathsToCheckout, mCoOptions, mOpHandler);

            // The after-trigger runs only when triggers are not skipped and at least one node was
            // checked out.
            if (!bSkipTriggersExecution && result.WkNodes.Count > 0)
            {
                TriggerManager.RunCheckOutTriggers(
                   EnumTriggerType.clientcheckout, EnumTriggerEventType.after,
                   string.Empty, GetCheckedOutPaths(result.WkNodes));
            }

            AddCheckedoutFiles(result.WkNodes, checkedoutFiles);

            // Without skipped errors no failure bookkeeping is done, so failedCoItemIds is left
            // untouched.
            if (result.SkippedErrors.Count == 0)
                return;

            ignoredErrors.AddRange(result.SkippedErrors);
            FillFailedCheckOutItemIds(result.WkNodes, changed, failedCoItemIds);
        }

        static string[] GetPathsToCheckout(
            string wkPath,
            List<Difference> changed,
            MergePathResolver pathResolver)
        {
            string[] pathsToCheckout = new string[changed.Count];

            for (int i = 0; i < changed.Count; i++)
            {
                pathsToCheckout[i] = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkPath,
                    pathResolver.GetDifferencePath(changed[i]),
                    Path.DirectorySeparatorChar);
            }

            return pathsToCheckout;
        }

        /// <summary>
        /// Builds a set of succeeded item ids, then marks each changed item missing from it as
        /// failed. Example: changed items 5, 6 and 7 with nodes for 5 and 7 put 6 into
        /// failedCoItemIds.
        /// </summary>
        static void FillFailedCheckOutItemIds(
            IList<WorkspaceTreeNode> coWkNodes, List<Difference> changed,
            Dictionary<long, object> failedCoItemIds)
        {
            Dictionary<long, object> succeededDiffItemIds =
                new Dictionary<long, object>(coWkNodes.Count);

            foreach (WorkspaceTreeNode node in coWkNodes)
                succeededDiffItemIds[node.RevInfo.ItemId] = null;

            for (int i = 0; i < changed.Count; i++)
            {
                if (succeededDiffItemIds.ContainsKey(changed[i].RevInfo.ItemId))
                    continue;

                failedCoItemIds[changed[i].RevInfo.ItemId] = null;
            }
        }

        /// <summary>
        /// Directory nodes are left out, so the dictionary, named skippedLocks here, receives file
        /// item ids only.
        /// </summary>
        static void AddCheckedoutFiles(
            IList<WorkspaceTreeNode> coWkNodes,
            Dictionary<long, object> skippedLocks)
        {
            foreach (WorkspaceTreeNode node in coWkNodes)
            {
                if (node.RevInfo.Type == EnumRevisionType.enDirectory)
                    continue;

                skippedLocks[node.RevInfo.ItemId] = null;
            }
        }

        static List<string> GetCheckedOutPaths(IList<WorkspaceTreeNode> coWkNodes)
        {
            List<string> result = new List<string>(coWkNodes.Count);

            foreach (WorkspaceTreeNode node in coWkNodes)
                result.Add(node.Name);

            return result;
        }

        readonly IOperationsHandler mOpHandler;

        readonly OpCheckoutOptions mCoOptions =
            OpCheckoutOptions.None;

        /// <summary>
        /// Set only in the undo mode; when true neither checkout trigger runs.
        /// </summary>
        readonly bool bSkipTriggersExecution = false;
    }
}
