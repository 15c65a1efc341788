/*
 * Finds the workspace holding the path and then compares disk against the workspace tree,
 * collecting only private changes. The comparison runs while the tree's reader lock is held. The
 * collected changes are filtered after the lock is released. They are printed and returned in the
 * order the scan produced them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Lists the private items under a workspace path, printing each. With bCheckExcluded the
    /// ignore rules apply and ignored items are left out; without bRecursePrivates the items
    /// inside a private directory are left out (the directory stands for them).
    /// </summary>
    public class FindPrivateCmdImpl : CmdImpl
    {
        public FindPrivateCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public IList FindPrivate(
            string path, bool bRecurse, bool bCheckExcluded, bool bRecursePrivates)
        {
            WorkspaceInfo wkInfo = CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);
            // Everything below dereferences wkInfo, so it is checked before any use.
            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", path);
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            IIgnoredFilter ignoredFilter = bCheckExcluded ?
                WkIgnoredFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true) :
                null;

            List<ChangeInfo> changes = new List<ChangeInfo>();
            FsReader fsReader = new FsReader();

            // The lock covers only the scan, including the tree node taken through
            // UnsafeGetInternalWorkspaceTreeNode. The finally block releases it even if the scan
            // throws.
            treeHandler.AcquireReaderLock(wkInfo);

            try
            {
                DiskChangesSearcher.ProcessChanges(
                    path,
                    fsReader.GetFsNodeFromPath(path),
                    treeHandler.UnsafeGetInternalWorkspaceTreeNode(wkInfo, path),
                    SearchChanges.GetTreeChangedNode(wkInfo, path, treeHandler),
                    changes,
                    bRecurse ? SearchChanges.RecursionDepth.Infinity : SearchChanges.RecursionDepth.Children,
                    wkInfo,
                    WorkspaceStatusOptions.FindPrivates,
                    ignoredFilter,
                    null,
                    ChangeTypes.Private,
                    null,
                    treeHandler,
                    fsReader,
                    new FileTypeChecker(GlobalConfig.Instance, wkInfo, true),
                    new DiskChangesSearcher.NeedPrivates(ChangeTypes.Private),
                    null);
            }
            finally
            {
                treeHandler.ReleaseReaderLock(wkInfo);
            }

            ArrayList result = new ArrayList();
            List<string> privateDirs = new List<string>();

            // Skipping depends on a private directory coming before its contents. With "a" then
            // "a/b.txt", "a" is recorded and "a/b.txt" is skipped; if the child came first, it
            // would be kept.
            foreach (ChangeInfo change in changes)
            {
                if (!bRecursePrivates && IsUnderAny(change.Path, privateDirs))
                    continue;

                // A skipped nested directory is not recorded, but its contents still fall under
                // the outer recorded directory.
                if (change.IsDirectory)
                    privateDirs.Add(change.Path);

                result.Add(change.Path);
                NotifyMessage(change.Path);
            }

            return result;
        }

        /// <summary>
        /// Checks the path against every recorded directory in turn, so the cost grows with the
        /// number of private directories found.
        /// </summary>
        static bool IsUnderAny(string path, List<string> dirs)
        {
            foreach (string dir in dirs)
            {
                if (PathHelper.IsParentOf(dir, path))
                    return true;
            }

            return false;
        }
    }
}
