/*
 * Finds workspace items under a path that are checked out, or whose files differ from what the
 * workspace tree records. It returns them as ChangedItem objects and also displays each one as
 * soon as it is found. FindChanged loads the workspace tree for the path, and ProcessChangedOnPath
 * walks that tree alongside the directory listing read from disk. At each level it checks the root
 * node, then every child file, and only afterwards recurses into child directories. The
 * FindChangedModifiers flags control recursion depth, whether checked-out items are reported,
 * whether contents are compared and whether the root is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class FindChangedCmdImpl : CmdImpl
    {
        public FindChangedCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public IList FindChanged(string path, FindChangedModifiers flags)
        {
            // Symbolic links are resolved first, so the workspace lookup and the tree both use the
            // real location.
            path = Platform.GetSymLinkPath(path);

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(path);
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get()
                .GetWorkspaceTreeHandler();

            // Environment.TickCount counts milliseconds, and these timings only feed debug log
            // lines.
            int startTime = Environment.TickCount;
            // The tree is fetched recursively only when RecurseInfinite is set, which matches how
            // deep ProcessChangedOnPath later descends.
            WorkspaceTreeNode wkTreeNode =
                wkTreeHandler.GetWorkspaceTree(wkInfo, path,
                    (flags & FindChangedModifiers.RecurseInfinite) == FindChangedModifiers.RecurseInfinite);
            mLog.DebugFormat("Time retrieving wktree {0} ms",
                Environment.TickCount - startTime);

            startTime = Environment.TickCount;
            List<ChangedItem> changedItems = new List<ChangedItem>();
            ProcessChangedOnPath(path, wkTreeNode, flags, changedItems);

            mLog.DebugFormat("Time finding changed {0} ms",
                Environment.TickCount - startTime);

            return changedItems;
        }

        /// <summary>
        /// Handles one directory level and then recurses. Results are appended to the shared
        /// changedItems list in walk order, so a directory's files come before those of its
        /// subdirectories.
        /// </summary>
        private void ProcessChangedOnPath(
            string path,
            WorkspaceTreeNode wkTreeNode,
            FindChangedModifiers flags,
            List<ChangedItem> changedItems)
        {
            if (wkTreeNode == null)
                return;

            // The root node is checked unless DontCheckRoot is set. Recursive calls set it because
            // each subdirectory was already examined as a child of its parent.
            if (CheckRoot(flags))
            {
                // Checked-out items are reported without any content comparison, unless
                // OnlyChanged limits the result to items that are not checked out but differ on
                // disk.
                if (wkTreeNode.RevInfo.CheckedOut)
                {
                    if ((flags & FindChangedModifiers.OnlyChanged)
                        != FindChangedModifiers.OnlyChanged)
                    {
                        ProcessChanged(path,
                            Path.GetDirectoryName(path),
                            wkTreeNode,
                            changedItems);
                    }
                }
                else
                {
                    // A root that is a directory and not checked out is never reported, because
                    // only files are compared.
                    if (wkTreeNode.RevInfo.Type != EnumRevisionType.enDirectory)
                    {
                        bool bIsChanged = ChangedFileChecker.IsChanged(
                            wkTreeNode.LocalInfo, path,
                            (flags & FindChangedModifiers.CheckContent)
                            == FindChangedModifiers.CheckContent);

                        if (bIsChanged)
                        {
                            ProcessChanged(path,
                                Path.GetDirectoryName(path),
                                wkTreeNode,
                                changedItems);
                        }
                    }
                }
            }

            // RecurseZero stops after the root, so children are neither listed nor compared.
            if (!wkTreeNode.HasChildren
                || ((flags & FindChangedModifiers.RecurseZero) == FindChangedModifiers.RecurseZero))
            {
                return;
            }

            // One disk listing per directory, keyed by name, is reused for every child lookup
            // instead of querying the file system for each file. A null or empty listing ends this
            // level, so none of its children are reported, not even checked-out ones.
            Dictionary<string, FsNode> fsNodes = mFsReader.GetNodesHashed(path);
            if (fsNodes == null || fsNodes.Count == 0)
                return;

            foreach (WorkspaceTreeNode wkNode in wkTreeNode.Children)
            {
                WorkspaceTreeNode curNode = wkNode;
                if (curNode == null || curNode.RevInfo == null)
                    continue;

                string curPath = Path.Combine(path, curNode.Name);

                if (mCloakedFilesFilter.IsCloaked(curPath))
                    continue;

                // Checked-out children, directories included, are reported before the directory
                // test below. A checked-out directory is therefore listed, but it is never
                // compared.
                if (curNode.RevInfo.CheckedOut)
                {
                    if ((flags & FindChangedModifiers.OnlyChanged)
                        != FindChangedModifiers.OnlyChanged)
                    {
                        ProcessChanged(
                            curPath,
                            path,
                            curNode,
                            changedItems);
                    }
                }
                else
                {
                    if (curNode.RevInfo.Type == EnumRevisionType.enDirectory)
                        continue;

                    // Children that exist in the tree but are missing on disk are skipped rather
                    // than reported as changed.
                    FsNode fsInfo = mFsReader.FindFsNode(fsNodes, curNode.Name);

                    if (fsInfo.IsMissing)
                        continue;

                    bool bIsChanged = ChangedFileChecker.IsChangedFsNode(
                        curNode.LocalInfo, curPath, fsInfo,
                        (flags & FindChangedModifiers.CheckContent)
                            == FindChangedModifiers.CheckContent);

                    if (bIsChanged)
                    {
                        ProcessChanged(
                            curPath,
                            path,
                            curNode,
                            changedItems);
                    }
                }
            }

            // memory optimization
            fsNodes = null;

            // This second pass over the same children recurses into directories only after every
            // file at this level has been handled. Example with RecurseInfinite on /wk/src: the
            // changed files of /wk/src are listed first, then /wk/src/lib is walked with
            // DontCheckRoot so that lib is not listed twice.
            foreach (WorkspaceTreeNode wkDirNode in wkTreeNode.Children)
            {
                WorkspaceTreeNode curNode = wkDirNode;
                if (!IsRecursiveAndDirectory(flags, curNode))
                    continue;

                // OK, we do not need to check changes on root child directories
                // as they have already been checked while checking contents
                flags |= FindChangedModifiers.DontCheckRoot;

                ProcessChangedOnPath(
                    Path.Combine(path, curNode.Name),
                    curNode,flags,
                    changedItems);
            }
        }

        /// <summary>
        /// Returns true only for directory nodes and only when RecurseInfinite is set, so without
        /// that flag the walk stays at the first level of children.
        /// </summary>
        private bool IsRecursiveAndDirectory(
            FindChangedModifiers flags,
            WorkspaceTreeNode node)
        {
            return ((flags & FindChangedModifiers.RecurseInfinite) ==
                    FindChangedModifiers.RecurseInfinite)
                   && (node.RevInfo.Type == EnumRevisionType.enDirectory);
        }

        bool CheckRoot(FindChangedModifiers flags)
        {
            return (flags & FindChangedModifiers.DontCheckRoot) != FindChangedModifiers.DontCheckRoot;
        }

        /// <summary>
        /// Adds the item to the result list and displays it at once, so output appears while the
        /// walk is still running.
        /// </summary>
        void ProcessChanged(
            string path,
            string parentPath,
            WorkspaceTreeNode node,
            List<ChangedItem> changedItems)
        {
            ChangedItem changedItem = GetChangedItem(
                path,
                parentPath,
                node);

            changedItems.Add(changedItem);
            DisplayObject(changedItem);
        }

        private ChangedItem GetChangedItem(string path, string parentPath, WorkspaceTreeNode node)
        {
            return new ChangedItem
            {
                Path = path,
                WkNode = node
            };
        }

        static readonly ILog mLog = LogManager.GetLogger("FindChanged");

        /// <summary>
        /// Shared by every walk this instance performs. Cloaked children are skipped before any
        /// checkout or content check.
        /// </summary>
        CloakedFilesFilter mCloakedFilesFilter = new CloakedFilesFilter(GlobalConfig.Instance, true);
        FsReader mFsReader = new FsReader();
    }
}
