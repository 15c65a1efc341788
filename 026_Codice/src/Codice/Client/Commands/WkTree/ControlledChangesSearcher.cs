/*
 * Collects controlled changes by walking the changes tree, matching each change node by name to
 * its workspace tree node through the adapter. Search covers the whole workspace from its client
 * path at infinite depth; SearchOnPath takes the adapter's reader lock, fetches both trees for the
 * path, recurses through ProcessNode, and releases the lock before splitting the collected
 * changes. Elapsed milliseconds for gathering and splitting are added to the caller's status
 * times. Only nodes present in the changes tree are ever visited, so workspace nodes with no
 * change node below them are never reached.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Commands.WkTree
{
    /// <summary>
    /// Finds the controlled changes of a workspace: it walks the changes tree together with the
    /// workspace tree (nodes of type T, read through IAdaptTreeNode) and reports each changed
    /// node whose types, as SearchChanges.GetChangeTypes combines them, include a searched type.
    /// </summary>
    public class ControlledChangesSearcher<T> : SearchChanges.ISearchChanges
        where T : class
    {
        /// <summary>
        /// Lets the same walk run over any workspace node type; AcquireReaderLock and
        /// ReleaseReaderLock bracket every read of the trees.
        /// </summary>
        public interface IAdaptTreeNode
        {
            TreeChangedNode GetChangedTreeForPath(string path);
            T GetTreeForPath(string path, bool bRecurse);
            List<T> GetChildren(T node);
            bool HasChildren(T node);
            string GetName(T node);
            FsNode GetFsNode(ChangeTypes changeTypes, T node);
            FileLocalInfo GetFileLocalInfo(T node);
            RevisionInfo GetRevisionInfo(T node);
            ClientXlink GetXlink(T node);
            MountPointWithPath GetMountPointForPath(
                string path, TreeChangedNode chgNode, T wkNode, MountPointWithPath parentMount);
            void AcquireReaderLock();
            void ReleaseReaderLock();
        }

        public ControlledChangesSearcher(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            IAdaptTreeNode adaptTree,
            ICloakedFilter cloakedFilter,
            FileTypeChecker fileTypeChecker)
        {
            mWkInfo = wkInfo;
            mOptions = options;
            mAdaptTree = adaptTree;
            mCloakedFilter = cloakedFilter;
            mFileTypeChecker = fileTypeChecker;
            // Computed once from the options, so every node of every search is filtered against
            // the same set of types.
            mTypesToSearch = SearchChanges.TypesToSearch.Get(options);
        }

        public List<ChangeInfo> Search(
            ref WorkspaceStatusTimes statusTimes,
            out List<FileWithContentUnchangedAndTimestampModified> fileTimestamps)
        {
            return SearchOnPath(
                mWkInfo.ClientPath,
                SearchChanges.RecursionDepth.Infinity,
                ref statusTimes,
                out fileTimestamps);
        }

        public List<ChangeInfo> SearchOnPath(
            string path,
            SearchChanges.RecursionDepth depth,
            ref WorkspaceStatusTimes statusTimes,
            out List<FileWithContentUnchangedAndTimestampModified> files)
        {
            int startTime = Environment.TickCount;

            // This searcher never adds to this list, so callers always get it back empty.
            files = new List<FileWithContentUnchangedAndTimestampModified>();
            List<ChangeInfo> changes = new List<ChangeInfo>();

            mAdaptTree.AcquireReaderLock();

            try
            {
                TreeChangedNode chgNode = mAdaptTree.GetChangedTreeForPath(path);
                // With depth None only the node itself is needed, so the workspace tree is asked
                // for it without its children.
                T wkNode = mAdaptTree.GetTreeForPath(
                    path, depth != SearchChanges.RecursionDepth.None);

                ProcessChanges(path, chgNode, wkNode, changes, depth);
            }
            finally
            {
                // Released in finally so that a failure while walking does not leave the reader
                // lock held.
                mAdaptTree.ReleaseReaderLock();
            }

            statusTimes.GettingChanges += Environment.TickCount - startTime;

            startTime = Environment.TickCount;
            // The split runs on the collected list after the lock is released, and its time goes
            // into SplittingChanges rather than GettingChanges.
            SearchChanges.SplitModifiedMovedChanges.Split(
                changes, mOptions, mTypesToSearch, mFileTypeChecker);
            statusTimes.SplittingChanges += Environment.TickCount - startTime;

            return changes;
        }

        protected void ProcessChanges(
            string basePath,
            TreeChangedNode chgNode,
            T wkNode,
            List<ChangeInfo> changes,
            SearchChanges.RecursionDepth depth)
        {
            // A path with no change node yields no changes at all, whatever the workspace tree
            // holds.
            if (chgNode == null)
                return;

            // The root is both the base path and the current path and has no parent mount.
            ProcessNode(basePath, basePath, chgNode, wkNode, null, changes, depth);
        }

        void ProcessNode(
            string basePath,
            string path,
            TreeChangedNode chgNode,
            T wkNode,
            MountPointWithPath parentMount,
            List<ChangeInfo> changes,
            SearchChanges.RecursionDepth depth)
        {
            // Each node's mount is derived from its parent's and then passed down to its own
            // children.
            MountPointWithPath mount = mAdaptTree.GetMountPointForPath(
                path, chgNode, wkNode, parentMount);

            ClientXlink wkXlink = wkNode == null ? null : mAdaptTree.GetXlink(wkNode);

            ChangeTypes types = SearchChanges.GetChangeTypes.Get(
                path, chgNode, wkXlink, mCloakedFilter);

            types = SearchChanges.CheckOutOfDateStructureNode(types, chgNode);

            // The destination of a move outside the searched path is not walked, so the move is
            // reported from its source.
            if (IsMovedSrcWithDstOutside(chgNode, basePath))
                types = SearchChanges.ReplaceMovedSrcByMovedType(types);

            // A node is reported only when its combined types hit at least one searched type, and
            // the change carries only the types GetNeededTypes keeps.
            if (SearchChanges.IsAnyTypeNeeded(types, mTypesToSearch))
            {
                ChangeTypes neededTypes = SearchChanges.GetNeededTypes(types, mTypesToSearch);

                changes.Add(SearchChanges.CreateChange.Create(
                    path,
                    neededTypes,
                    wkNode == null ? FsNode.Missing : mAdaptTree.GetFsNode(neededTypes, wkNode),
                    wkNode == null ? null : mAdaptTree.GetRevisionInfo(wkNode),
                    wkNode == null ? null : mAdaptTree.GetFileLocalInfo(wkNode),
                    wkXlink,
                    chgNode,
                    mount,
                    parentMount,
                    0,
                    mWkInfo,
                    mFileTypeChecker));
            }

            // Recursion follows the changes tree only; a node without change children ends the
            // walk on that branch.
            if (depth == SearchChanges.RecursionDepth.None || !chgNode.HasChildren)
                return;

            // Children turns into None for the next level, so SearchOnPath with Children on a
            // folder reports the folder and its direct changed children but nothing deeper;
            // Infinity stays Infinity.
            SearchChanges.RecursionDepth childrenDepth =
                depth == SearchChanges.RecursionDepth.Children ?
                    SearchChanges.RecursionDepth.None :
                    SearchChanges.RecursionDepth.Infinity;

            Dictionary<string, T> wkChildren = GetChildrenByName(wkNode);

            for (int i = 0; i < chgNode.ChildrenCount; i++)
            {
                TreeChangedNode child = chgNode.GetChildAt(i);

                T wkChild;
                // When no workspace child has this name, wkChild stays null and the child is
                // reported as missing on disk.
                wkChildren.TryGetValue(child.Name, out wkChild);

                ProcessNode(
                    basePath,
                    System.IO.Path.Combine(path, child.Name),
                    child,
                    wkChild,
                    mount,
                    changes,
                    childrenDepth);
            }
        }

        /// <summary>
        /// Only a moved source can qualify; every other node keeps its types unchanged.
        /// </summary>
        bool IsMovedSrcWithDstOutside(TreeChangedNode chgNode, string basePath)
        {
            if (!chgNode.MovedSrc)
                return false;

            return SearchChanges.IsMovedDstOutsideBasePath(
                chgNode, basePath, mWkInfo.ClientPath);
        }

        Dictionary<string, T> GetChildrenByName(T wkNode)
        {
            // Keys use the default ordinal, case-sensitive string comparison, and if two children
            // share a name the later one overwrites the earlier.
            Dictionary<string, T> result = new Dictionary<string, T>();

            if (wkNode == null || !mAdaptTree.HasChildren(wkNode))
                return result;

            foreach (T child in mAdaptTree.GetChildren(wkNode))
                result[mAdaptTree.GetName(child)] = child;

            return result;
        }

        /// <summary>
        /// Protected so derived searchers can reach the same collaborators and searched types.
        /// </summary>
        protected readonly WorkspaceInfo mWkInfo;
        protected readonly WorkspaceStatusOptions mOptions;
        protected readonly IAdaptTreeNode mAdaptTree;
        protected readonly ICloakedFilter mCloakedFilter;
        protected readonly FileTypeChecker mFileTypeChecker;
        protected readonly ChangeTypes mTypesToSearch;
    }
}
