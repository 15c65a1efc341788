/*
 * The public GetStatus resolves the full path, the workspace, its tree and an optional ignore
 * filter, then hands them to a recursive GetStatus. The recursive method visits disk entries first
 * and then, with WithNotOnDiskInfo, the tree children missing from disk. CalculateStatus chooses
 * each item's status and Print displays it. Each phase adds its elapsed Environment.TickCount
 * milliseconds to a field of mTimer, which is shared by every call on the instance.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree.OperationsChecker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Works out the status of a path (and its children with Recurse) from the workspace tree and
    /// the disk, and displays each item as {path, status} or, with loaded revision info,
    /// {path, status, revision, repository, branch}. Times every phase in a GetStatusTimer.
    /// </summary>
    public class GetStatusCmdImpl : CmdImpl
    {
        public GetStatusCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
            // Timing starts when the command object is built, not at the first GetStatus call.
            mTimer.Start(Environment.TickCount);
        }

        public GetStatusTimer GetStatistics()
        {
            return mTimer;
        }

        public void GetStatus(string path, GetStatusModifiers modifiers)
        {
            long start = Environment.TickCount;

            string fullPath = Path.GetFullPath(path);
            mTimer.pathResolverTime += Environment.TickCount - start;

            long t = Environment.TickCount;
            WorkspaceInfo wkInfo;
            bool bInWorkspace = GetWorkspaceInfo.TryFromPath(fullPath, out wkInfo);
            mTimer.getWorkspaceInfoTime += Environment.TickCount - t;

            // Outside a workspace only the path itself is printed, even with Recurse.
            if (!bInWorkspace)
            {
                Print(fullPath, Status.NotInWorkspace, null, null, modifiers);
                // beforeRecurseTime is measured from the start of the call, so it includes path
                // resolution and the workspace lookup.
                mTimer.beforeRecurseTime += Environment.TickCount - start;
                return;
            }

            t = Environment.TickCount;
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            WorkspaceTreeNode wkNode = treeHandler.GetWorkspaceTree(
                wkInfo, fullPath, Has(modifiers, GetStatusModifiers.Recurse));
            mTimer.getWorkspaceTreeTime += Environment.TickCount - t;

            IIgnoredFilter ignoredFilter = Has(modifiers, GetStatusModifiers.WithIgnoredInfo) ?
                WkIgnoredFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true) :
                null;

            // Same starting point, so on this path the time includes loading the tree and building
            // the filter.
            mTimer.beforeRecurseTime += Environment.TickCount - start;

            t = Environment.TickCount;
            GetStatus(wkInfo, treeHandler, ignoredFilter, fullPath, wkNode, modifiers);
            mTimer.getStatusRecursive += Environment.TickCount - t;
        }

        void GetStatus(
            WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler, IIgnoredFilter ignoredFilter,
            string path, WorkspaceTreeNode wkNode, GetStatusModifiers modifiers)
        {
            bool bOnDisk = File.Exists(path) || Directory.Exists(path);

            Status status = CalculateStatus(
                wkInfo, treeHandler, ignoredFilter, path, wkNode, bOnDisk, modifiers);

            // Items missing from disk are only reported when the not-on-disk info is asked for.
            if (bOnDisk || Has(modifiers, GetStatusModifiers.WithNotOnDiskInfo) || wkNode == null)
                Print(path, status, wkNode, treeHandler, modifiers);

            if (!Has(modifiers, GetStatusModifiers.Recurse))
                return;

            long t = Environment.TickCount;
            // A file or a missing path has no entries, so recursion stops there.
            string[] entries = Directory.Exists(path) ?
                Directory.GetFileSystemEntries(path) : new string[0];
            mTimer.fsNodesTime += Environment.TickCount - t;

            foreach (string entry in entries)
            {
                string name = Path.GetFileName(entry);

                // The workspace configuration directory is no workspace item.
                if (PathHelper.IsSamePath(path, wkInfo.ClientPath) && WkChecker.IsWkConfigDir(name))
                    continue;

                // Entries with no tree node are passed a null node, so a whole private directory
                // is walked as ignored or not controlled items.
                WorkspaceTreeNode child = wkNode == null ? null : ChildSearcher.GetChildByName(wkNode, name);
                GetStatus(wkInfo, treeHandler, ignoredFilter, entry, child, modifiers);
            }

            // Second pass: tree children that are absent from disk, which the disk listing could
            // not reach.
            if (wkNode == null || !wkNode.HasChildren
                || !Has(modifiers, GetStatusModifiers.WithNotOnDiskInfo))
                return;

            foreach (WorkspaceTreeNode child in wkNode.Children)
            {
                t = Environment.TickCount;
                string childPath = Path.Combine(path, child.Name);
                mTimer.pathCombineTime += Environment.TickCount - t;

                // Children that exist on disk were already visited in the first loop; this check
                // keeps them from being printed twice.
                if (!File.Exists(childPath) && !Directory.Exists(childPath))
                    GetStatus(wkInfo, treeHandler, ignoredFilter, childPath, child, modifiers);
            }
        }

        Status CalculateStatus(
            WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler, IIgnoredFilter ignoredFilter,
            string path, WorkspaceTreeNode wkNode, bool bOnDisk, GetStatusModifiers modifiers)
        {
            // With no tree node, a missing path gives NotOnDisk. A present path gives Ignored if a
            // filter exists and matches, otherwise NotControlled.
            if (wkNode == null)
            {
                if (!bOnDisk)
                    return Status.NotOnDisk;

                long t = Environment.TickCount;
                bool bIgnored = ignoredFilter != null && ignoredFilter.IsIgnored(path);
                mTimer.checkExcludedTime += Environment.TickCount - t;

                return bIgnored ? Status.Ignored : Status.NotControlled;
            }

            // Without WithNotOnDiskInfo, a missing controlled item falls through to CheckOut or
            // Controlled. The caller does not print such items.
            bool bNotOnDisk = !bOnDisk && Has(modifiers, GetStatusModifiers.WithNotOnDiskInfo);

            // A checked-out item is Added only when WithAddedInfo is set and its changed-tree node
            // is marked added. Otherwise it is CheckOut, and each has a NotOnDisk variant.
            if (wkNode.RevInfo.CheckedOut)
            {
                if (Has(modifiers, GetStatusModifiers.WithAddedInfo) && IsAdded(wkInfo, treeHandler, path))
                    return bNotOnDisk ? Status.AddedNotOnDisk : Status.Added;

                return bNotOnDisk ? Status.CheckoutNotOnDisk : Status.CheckOut;
            }

            if (bNotOnDisk)
                return Status.CheckinNotOnDisk;

            // The content check runs only for on-disk, checked-in items when WithChangedInfo is
            // set.
            if (bOnDisk && Has(modifiers, GetStatusModifiers.WithChangedInfo) && IsChanged(path, wkNode))
                return Status.Changed;

            return Status.Controlled;
        }

        static bool IsAdded(WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler, string path)
        {
            TreeChangedNode changedNode = treeHandler.GetChangedNodeForPath(wkInfo, path);
            return changedNode != null && changedNode.Added;
        }

        bool IsChanged(string path, WorkspaceTreeNode wkNode)
        {
            // Directories and nodes without local info count as unchanged.
            if (wkNode.LocalInfo == null || !File.Exists(path))
                return false;

            long t = Environment.TickCount;
            bool bChanged = ChangedFileChecker.IsChanged(wkNode.LocalInfo, path, false);
            mTimer.checkChangedTime += Environment.TickCount - t;
            return bChanged;
        }

        void Print(
            string path, Status status, WorkspaceTreeNode wkNode,
            IWorkspaceTreeHandler treeHandler, GetStatusModifiers modifiers)
        {
            long start = Environment.TickCount;

            // By default two values are displayed. The five-value form needs
            // WithLoadedRevisionInfo and a tree node.
            object[] args = new object[] { path, status };

            // Revision, repository and branch are only known for controlled items.
            if (Has(modifiers, GetStatusModifiers.WithLoadedRevisionInfo) && wkNode != null)
            {
                args = new object[] {
                    path, status, wkNode.RevInfo,
                    treeHandler.GetRepositoryFromPath(path),
                    treeHandler.TryGetWorkingBranch(path) };
            }

            long t = Environment.TickCount;
            DisplayObject(args);
            mTimer.displayObjectsTime += Environment.TickCount - t;

            mTimer.printMethodTime += Environment.TickCount - start;
        }

        /// <summary>
        /// True only when every bit of flag is set. For example, modifiers Recurse|WithAddedInfo
        /// with flag Recurse gives true.
        /// </summary>
        static bool Has(GetStatusModifiers modifiers, GetStatusModifiers flag)
        {
            return (modifiers & flag) == flag;
        }

        /// <summary>
        /// Starts once in the constructor and keeps accumulating across every GetStatus call on
        /// this instance.
        /// </summary>
        readonly GetStatusTimer mTimer = new GetStatusTimer();
    }
}
