/*
 * Fetches the tree an ls command prints, from a changeset, a selector, a workspace selector or the
 * workspace itself. The first three return TreeContent and pass it through CheckLsTree, which
 * raises LS_ITEM_NOT_FOUND when the tree is missing. When the instance was built with
 * bThrowOnNotFoundError set to false, that check is skipped and callers must handle a null tree.
 * LsFromWorkspace returns the workspace tree node from the handler taken in the constructor and
 * does no such check.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands.Ls
{
    public class LsCmdImpl : CmdImpl
    {
        /// <summary>
        /// Keeps the default of throwing when the requested item has no tree.
        /// </summary>
        public LsCmdImpl(ICmdNotifier notifier)
            : this(notifier, true)
        {
        }
        private readonly bool mbThrowOnNotFoundError = true;
        public LsCmdImpl(ICmdNotifier notifier, bool bThrowOnNotFoundError)
            : base(notifier)
        {
            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mbThrowOnNotFoundError = bThrowOnNotFoundError;
        }

        public TreeContent LsFromChangeset(
            RepositoryInfo repInfo, long changesetId, string cmPath, bool bRecursive)
        {
            TreeContent treeContent = SelectorSolver.GetSelectorContent(repInfo,
                changesetId, cmPath, bRecursive);

            CheckLsTree(treeContent, cmPath);

            return treeContent;
        }

        public TreeContent LsFromSelector(string selector, string cmPath, bool bRecursive)
        {
            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            SelectorFlags flags = SelectorFlags.None;
            if (bRecursive)
                flags |= SelectorFlags.Recursive;

            TreeContent treeContent = selectorHandler.GetSelectorContent(
                selector, cmPath, flags);

            CheckLsTree(treeContent, cmPath);

            return treeContent;
        }

        public TreeContent LsFromWorkspaceSelector(
            WorkspaceInfo wkInfo, string path, bool bRecursive, out string workspacePath)
        {
            // The symlink form of the path is resolved before the query, and the final path goes
            // back through the out parameter, so the caller prints with the same path that was
            // queried.
            workspacePath = Platform.GetSymLinkPath(path);
            Platform.TryResolveSymlinkFinalPath(ref workspacePath);
            TreeContent treeContent = GetWorkspaceSelectorContent(wkInfo, workspacePath, bRecursive);

            CheckLsTree(treeContent, workspacePath);

            return treeContent;
        }

        public WorkspaceTreeNode LsFromWorkspace(
            WorkspaceInfo wkInfo, ref string path, bool bRecursive)
        {
            // The ref parameter hands the symlink-adjusted path back to the caller.
            path = Platform.GetSymLinkPath(path);
            return mTreeHandler.GetWorkspaceTree(wkInfo, path, bRecursive);
        }

        TreeContent GetWorkspaceSelectorContent(
            WorkspaceInfo wkInfo, string workspacePath, bool bRecursive)
        {
            ISelectorHandler selectorHandler = CmConnection.Get().GetWorkspaceSelectorHandler();
            // The selector handler works on repository paths, so the client path is converted
            // relative to the workspace root in wkInfo.ClientPath.
            string cmPath = WorkspacePath.ClientToCM(workspacePath, wkInfo.ClientPath);

            SelectorFlags flags = bRecursive ? SelectorFlags.Recursive : SelectorFlags.None;

            return selectorHandler.GetWorkspaceSelectorContent(wkInfo, cmPath, flags);
        }

        void CheckLsTree(TreeContent treeContent, string path)
        {
            if (!mbThrowOnNotFoundError)
                return;

            if (treeContent == null || treeContent.Tree == null)
                throw new CmClientException("LS_ITEM_NOT_FOUND", path);
        }

        IWorkspaceTreeHandler mTreeHandler;
    }
}
