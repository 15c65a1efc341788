/*
 * Gathers a workspace's changes by walking disk, workspace tree and changes tree side by side.
 * SearchOnPath reads the three root nodes for a path under the tree handler's reader lock and
 * passes them to the static ProcessChanges, which loads every collaborator into a Walker whose
 * shared Changes and UnchangedFiles lists fill up as Process recurses over the union of child
 * names. After the lock is released, locally deleted and private items can be paired into local
 * moves when the options ask for it, and the list is then split into modified and moved changes.
 * Each phase adds its elapsed milliseconds to the matching field of the caller's status times.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Commands.WkTree
{
    /// <summary>
    /// Finds the changes of a workspace by walking the disk together with the workspace tree
    /// and the changes tree. A controlled item missing on disk is locally deleted; a controlled
    /// file whose size differs, or whose timestamp differs and whose content hashes differently,
    /// is changed; an item on disk that is not controlled is private, or ignored when the
    /// ignore rules say so (an ignored directory is not walked). The controlled changes come from
    /// the changes tree as SearchChanges.GetChangeTypes combines them.
    /// </summary>
    public class DiskChangesSearcher : SearchChanges.ISearchChanges
    {
        /// <summary>
        /// Tells whether private items are looked for under a path.
        /// </summary>
        public class NeedPrivates
        {
            /// <summary>
            /// Decided once from the searched types: if neither Private nor Ignored is searched,
            /// items that are not controlled are skipped without consulting the ignore rules.
            /// IsNeeded is virtual so a subclass can decide per path.
            /// </summary>
            public NeedPrivates(ChangeTypes typesToSearch)
            {
                mbNeeded = ChangeTypesOperator.ContainsAny(
                    typesToSearch, ChangeTypes.Private | ChangeTypes.Ignored);
            }

            public virtual bool IsNeeded(string path)
            {
                return mbNeeded;
            }

            readonly bool mbNeeded;
        }

        public DiskChangesSearcher(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions,
            IWorkspaceTreeHandler treeHandler,
            ICloakedFilter cloakedFilter,
            IIgnoredFilter ignoredFilter,
            IHiddenChangesFilter hiddenChangedFilter,
            IChangesContentDownloader downloader,
            FsReader.IFsNodeReader fsReader)
        {
            mWkInfo = wkInfo;
            mOptions = options;
            mMatchingOptions = matchingOptions;
            mTreeHandler = treeHandler;
            mCloakedFilter = cloakedFilter;
            mIgnoredFilter = ignoredFilter;
            mHiddenChangedFilter = hiddenChangedFilter;
            mDownloader = downloader;
            mFsReader = new FsReader(fsReader);
            // This searcher builds its own file type checker from the global configuration rather
            // than taking one from the caller.
            mFileTypeChecker = new FileTypeChecker(GlobalConfig.Instance, wkInfo, true);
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

            files = new List<FileWithContentUnchangedAndTimestampModified>();
            List<ChangeInfo> changes = new List<ChangeInfo>();

            // The internal workspace node is read and walked entirely inside this lock; move
            // matching and splitting happen only after release.
            mTreeHandler.AcquireReaderLock(mWkInfo);

            try
            {
                ProcessChanges(
                    path,
                    mFsReader.GetFsNodeFromPath(path),
                    mTreeHandler.UnsafeGetInternalWorkspaceTreeNode(mWkInfo, path),
                    SearchChanges.GetTreeChangedNode(mWkInfo, path, mTreeHandler),
                    changes, depth, mWkInfo, mOptions, mIgnoredFilter, mCloakedFilter,
                    mTypesToSearch, mHiddenChangedFilter, mTreeHandler, mFsReader,
                    mFileTypeChecker, new NeedPrivates(mTypesToSearch), files);
            }
            finally
            {
                mTreeHandler.ReleaseReaderLock(mWkInfo);
            }

            statusTimes.GettingChanges += Environment.TickCount - startTime;

            // Local move matching is optional and its time goes into MatchingMoved; splitting
            // always follows it, on the list as matching left it.
            if (SearchChanges.OptionEnabled.Is(mOptions, WorkspaceStatusOptions.CalculateLocalMoves))
            {
                startTime = Environment.TickCount;
                MatchLocalMoves(changes);
                statusTimes.MatchingMoved += Environment.TickCount - startTime;
            }

            startTime = Environment.TickCount;
            SearchChanges.SplitModifiedMovedChanges.Split(
                changes, mOptions, mTypesToSearch, mFileTypeChecker);
            statusTimes.SplittingChanges += Environment.TickCount - startTime;

            return changes;
        }

        /// <summary>
        /// Each locally deleted item is paired with a private one into a local move, files
        /// first, then directories.
        /// </summary>
        void MatchLocalMoves(List<ChangeInfo> changes)
        {
            // Both searchers work on the same list in turn, so the directory searcher sees only
            // what the file searcher left.
            new DiskFileMovedSearcher(mMatchingOptions, mDownloader).ProcessMoved(changes);
            new DiskDirectoryMovedSearcher(mMatchingOptions, mTypesToSearch, true)
                .ProcessMoved(changes);
        }

        /// <summary>
        /// unchangedFiles, when given, gets the controlled files whose timestamp changed while
        /// their content did not, so the workspace can store their new timestamp.
        /// </summary>
        public static void ProcessChanges(
            string path,
            FsNode fsNode,
            WorkspaceTreeNode wkNode,
            TreeChangedNode chgNode,
            List<ChangeInfo> changes,
            SearchChanges.RecursionDepth depth,
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            IIgnoredFilter ignoredFilter,
            ICloakedFilter cloakedFilter,
            ChangeTypes typesToSearch,
            IHiddenChangesFilter hiddenChangedFilter,
            IWorkspaceTreeHandler treeHandler,
            FsReader fsReader,
            FileTypeChecker fileTypeChecker,
            NeedPrivates needPrivates,
            List<FileWithContentUnchangedAndTimestampModified> unchangedFiles)
        {
            // The walker holds every argument so the recursive calls pass only the per-node
            // values.
            Walker walker = new Walker();
            walker.WkInfo = wkInfo;
            walker.Options = options;
            walker.IgnoredFilter = ignoredFilter;
            walker.CloakedFilter = cloakedFilter;
            walker.TypesToSearch = typesToSearch;
            walker.HiddenChangedFilter = hiddenChangedFilter;
            walker.TreeHandler = treeHandler;
            walker.FsReader = fsReader;
            walker.FileTypeChecker = fileTypeChecker;
            walker.NeedPrivates = needPrivates;
            walker.UnchangedFiles = unchangedFiles;
            walker.Changes = changes;

            // The root of the walk has no parent mount.
            walker.Process(path, fsNode, wkNode, chgNode, null, depth);
        }

        class Walker
        {
            internal WorkspaceInfo WkInfo;
            internal WorkspaceStatusOptions Options;
            internal IIgnoredFilter IgnoredFilter;
            internal ICloakedFilter CloakedFilter;
            internal ChangeTypes TypesToSearch;
            internal IHiddenChangesFilter HiddenChangedFilter;
            internal IWorkspaceTreeHandler TreeHandler;
            internal FsReader FsReader;
            internal FileTypeChecker FileTypeChecker;
            internal NeedPrivates NeedPrivates;
            internal List<FileWithContentUnchangedAndTimestampModified> UnchangedFiles;
            internal List<ChangeInfo> Changes;

            internal void Process(
                string path,
                FsNode fsNode,
                WorkspaceTreeNode wkNode,
                TreeChangedNode chgNode,
                MountPointWithPath parentMount,
                SearchChanges.RecursionDepth depth)
            {
                // An item counts as controlled when the workspace tree knows it, or the changes
                // tree has it and it is not deleted, or it is deleted and also gone from disk. A
                // deleted change whose item is still on disk, with no workspace node, is treated
                // as a new uncontrolled item.
                bool bControlled = wkNode != null || (chgNode != null && (!chgNode.Deleted || fsNode.IsMissing));

                // Neither controlled nor on disk leaves nothing to report and nothing to walk
                // below.
                if (!bControlled && fsNode.IsMissing)
                    return;

                ClientXlink wkXlink = wkNode == null ? null : XlinkWorkspaceTreeNode.GetXlink(wkNode);

                ChangeTypes types = SearchChanges.GetChangeTypes.Get(
                    path, chgNode, wkXlink, CloakedFilter);

                bool bIgnored = false;

                if (bControlled)
                {
                    // Disk-based types are added on top of those from the changes tree, so a
                    // checked-out file can also be Changed.
                    types |= GetLocalTypes(path, fsNode, wkNode, chgNode, types);
                }
                else
                {
                    // When privates are not needed here, an uncontrolled item is dropped before
                    // the ignore check and its children are never walked.
                    if (!NeedPrivates.IsNeeded(path))
                        return;

                    // With no ignore filter every uncontrolled item is private.
                    bIgnored = IgnoredFilter != null && IgnoredFilter.IsIgnored(path);
                    types |= bIgnored ? ChangeTypes.Ignored : ChangeTypes.Private;
                }

                // The mount is computed even when the node is not reported, because its children
                // inherit it.
                MountPointWithPath mount = SearchChanges.GetMountPoint(
                    path, chgNode, wkNode, parentMount, TreeHandler, WkInfo);

                if (SearchChanges.IsAnyTypeNeeded(types, TypesToSearch))
                {
                    Changes.Add(SearchChanges.CreateChange.Create(
                        path,
                        SearchChanges.GetNeededTypes(types, TypesToSearch),
                        fsNode,
                        wkNode == null ? null : wkNode.RevInfo,
                        wkNode == null ? null : wkNode.LocalInfo,
                        wkXlink,
                        chgNode,
                        mount,
                        parentMount,
                        0,
                        WkInfo,
                        FileTypeChecker));
                }

                // An ignored directory is not walked, so nothing beneath it is reported.
                if (depth == SearchChanges.RecursionDepth.None || bIgnored)
                    return;

                // Files end the walk; only something judged a directory has its children visited.
                if (!IsDirectory(fsNode, wkNode, chgNode))
                    return;

                ProcessChildren(path, fsNode, wkNode, chgNode, mount, depth);
            }

            void ProcessChildren(
                string path,
                FsNode fsNode,
                WorkspaceTreeNode wkNode,
                TreeChangedNode chgNode,
                MountPointWithPath mount,
                SearchChanges.RecursionDepth depth)
            {
                // Children turns into None for the next level, limiting the walk to one level
                // below the start.
                SearchChanges.RecursionDepth childrenDepth =
                    depth == SearchChanges.RecursionDepth.Children ?
                        SearchChanges.RecursionDepth.None :
                        SearchChanges.RecursionDepth.Infinity;

                // No disk listing is read when the node is missing or is not a directory.
                Dictionary<string, FsNode> fsChildren = fsNode.IsMissing || !fsNode.IsDir ?
                    null : FsReader.GetNodesHashed(path);

                Dictionary<string, WorkspaceTreeNode> wkChildren =
                    new Dictionary<string, WorkspaceTreeNode>(PathHelper.GetPathComparer());
                if (wkNode != null && wkNode.HasChildren)
                {
                    foreach (WorkspaceTreeNode child in wkNode.Children)
                        wkChildren[child.Name] = child;
                }

                Dictionary<string, TreeChangedNode> chgChildren =
                    new Dictionary<string, TreeChangedNode>(PathHelper.GetPathComparer());
                if (chgNode != null)
                {
                    for (int i = 0; i < chgNode.ChildrenCount; i++)
                    {
                        TreeChangedNode child = chgNode.GetChildAt(i);
                        // A moved source never replaces an entry already present, while any other
                        // child does: a moved-source a.txt next to an added a.txt resolves to the
                        // added one in either order.
                        if (!child.MovedSrc || !chgChildren.ContainsKey(child.Name))
                            chgChildren[child.Name] = child;
                    }
                }

                // The union lets items found only on disk, only in the workspace tree or only in
                // the changes tree each be visited once.
                HashSet<string> uniqueNames = new HashSet<string>(PathHelper.GetPathComparer());
                if (fsChildren != null)
                    uniqueNames.UnionWith(fsChildren.Keys);
                uniqueNames.UnionWith(wkChildren.Keys);
                uniqueNames.UnionWith(chgChildren.Keys);

                List<string> names = new List<string>(uniqueNames);
                // Ordinal sorting fixes the visiting order and so the order of the resulting
                // changes: "B" comes before "a".
                names.Sort(StringComparer.Ordinal);

                foreach (string name in names)
                {
                    WorkspaceTreeNode wkChild;
                    wkChildren.TryGetValue(name, out wkChild);

                    TreeChangedNode chgChild;
                    chgChildren.TryGetValue(name, out chgChild);

                    Process(
                        Path.Combine(path, name),
                        FsReader.FindFsNode(fsChildren, name),
                        wkChild,
                        chgChild,
                        mount,
                        childrenDepth);
                }
            }

            ChangeTypes GetLocalTypes(
                string path, FsNode fsNode, WorkspaceTreeNode wkNode, TreeChangedNode chgNode,
                ChangeTypes types)
            {
                // A deleted item or the source of a move gets no local types, whether or not it is
                // still on disk.
                if (chgNode != null && (chgNode.Deleted || chgNode.MovedSrc))
                    return ChangeTypes.None;

                // A controlled item absent from disk is locally deleted.
                if (fsNode.IsMissing)
                    return ChangeTypes.LocallyDeleted;

                // Directories and items without workspace local info are never compared for
                // content.
                if (fsNode.IsDir || wkNode == null || wkNode.LocalInfo == null)
                    return ChangeTypes.None;

                // A checked-out file skips the content comparison when the options say so.
                if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.CheckedOut) &&
                    SearchChanges.OptionEnabled.Is(Options, WorkspaceStatusOptions.SkipCheckIsCheckedoutChanged))
                    return ChangeTypes.None;

                if (!IsChanged(path, fsNode, wkNode.LocalInfo))
                    return ChangeTypes.None;

                // A change the hidden-changes filter matches is reported as both Changed and
                // HiddenChanged.
                if (HiddenChangedFilter != null && HiddenChangedFilter.IsHiddenChanged(path))
                    return ChangeTypes.Changed | ChangeTypes.HiddenChanged;

                return ChangeTypes.Changed;
            }

            bool IsChanged(string path, FsNode fsNode, FileLocalInfo localInfo)
            {
                // A size difference decides at once without reading the file.
                if (fsNode.Size != localInfo.Size)
                    return true;

                // Equal size and equal timestamp are taken as unchanged without hashing.
                if (fsNode.LastModifiedUtc == localInfo.UtcTimestamp)
                    return false;

                // Symlinks are not hashed, so a symlink with the same size but a new timestamp
                // always counts as changed.
                string hash = fsNode.IsSymlink ?
                    null : BaseServices.CalcHashCode(path);

                // Same size, new timestamp and equal hash means the content did not change; the
                // file is recorded with its new timestamp when a list was given. For example, two
                // 120-byte versions with the same hash are unchanged.
                if (hash != null && hash == localInfo.Hash)
                {
                    if (UnchangedFiles != null)
                        UnchangedFiles.Add(new FileWithContentUnchangedAndTimestampModified(
                            path, fsNode.LastModifiedUtc));
                    return false;
                }

                return true;
            }

            static bool IsDirectory(FsNode fsNode, WorkspaceTreeNode wkNode, TreeChangedNode chgNode)
            {
                // An item gone from disk takes its kind from the change node; otherwise the disk
                // node and the workspace revision decide.
                if (fsNode.IsMissing && chgNode != null)
                    return chgNode.IsDirectory();

                return SearchChanges.IsDirectory(fsNode, wkNode == null ? null : wkNode.RevInfo);
            }
        }

        /// <summary>
        /// Protected so derived searchers share the same collaborators and searched types.
        /// </summary>
        protected readonly WorkspaceInfo mWkInfo;
        protected readonly WorkspaceStatusOptions mOptions;
        protected readonly MovedMatchingOptions mMatchingOptions;
        protected readonly IWorkspaceTreeHandler mTreeHandler;
        protected readonly ICloakedFilter mCloakedFilter;
        protected readonly IIgnoredFilter mIgnoredFilter;
        protected readonly IHiddenChangesFilter mHiddenChangedFilter;
        protected readonly IChangesContentDownloader mDownloader;
        protected readonly FsReader mFsReader;
        protected readonly FileTypeChecker mFileTypeChecker;
        protected readonly ChangeTypes mTypesToSearch;
    }
}
