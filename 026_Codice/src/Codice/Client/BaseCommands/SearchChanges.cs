/*
 * Helpers for a workspace status search. They turn status options into a mask of change types,
 * classify changed-tree nodes into change-type flags, and build ChangeInfo records with their data
 * type and mount point. A post-pass splits entries that are both moved and modified.
 * TypesToSearch.Get produces the mask that GetNeededTypes, IsAnyTypeNeeded and Split compare
 * against. GetChangeTypes.Get yields a node's flags, and every CreateChange overload funnels into
 * the ten-argument Create. SearchOnPaths runs an ISearchChanges implementation once per path and
 * adds each call's timings into the caller's WorkspaceStatusTimes. Cloaked checks add their
 * elapsed time to a StatTimer.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    public static class SearchChanges
    {
        public enum RecursionDepth
        {
            None,
            Children,
            Infinity
        }

        /// <summary>
        /// Search covers the whole workspace and SearchOnPath covers one path to a given depth.
        /// Both add timings through the ref argument and return, through the out argument, files
        /// whose content is unchanged but whose timestamp was modified.
        /// </summary>
        public interface ISearchChanges
        {
            List<ChangeInfo> Search(
                ref WorkspaceStatusTimes statusTimes,
                out List<FileWithContentUnchangedAndTimestampModified> fileTimestamps);

            List<ChangeInfo> SearchOnPath(
                string path,
                RecursionDepth depth,
                ref WorkspaceStatusTimes statusTimes,
                out List<FileWithContentUnchangedAndTimestampModified> files);
        }

        public static class SearchOnPaths
        {
            /// <summary>
            /// Runs the searcher on each path in order and concatenates the results. On a null or
            /// empty list it returns an empty list, leaves unchangedFiles null and leaves
            /// statusTimes untouched. unchangedFiles is reassigned on every iteration, so
            /// afterwards it holds only what the last SearchOnPath call returned.
            /// </summary>
            public static List<ChangeInfo> Search(
                ISearchChanges searcher,
                IList<string> paths,
                bool processSymlinks,
                RecursionDepth depth,
                ref WorkspaceStatusTimes statusTimes,
                out List<FileWithContentUnchangedAndTimestampModified> unchangedFiles)
            {
                unchangedFiles = null;
                List<ChangeInfo> changes = new List<ChangeInfo>();
                if (paths == null || paths.Count == 0)
                    return changes;

                WorkspaceStatusTimes newStatusTimes = new WorkspaceStatusTimes();

                foreach (string path in paths)
                {
                    // A fresh instance per path means the four sums below add only this call's
                    // times. For example, two paths taking 10 ms and 15 ms in GettingChanges raise
                    // the caller's GettingChanges by 25 ms.
                    newStatusTimes = new WorkspaceStatusTimes();
                    changes.AddRange(searcher.SearchOnPath(
                        GetFixedPath(path, processSymlinks), depth,
                        ref newStatusTimes,
                        out unchangedFiles));

                    // The results are added to the caller's values rather than replacing them, and
                    // only these four timers are accumulated.
                    statusTimes.GettingChanges += newStatusTimes.GettingChanges;
                    statusTimes.DownloadingMovedMatchCandidates += newStatusTimes.DownloadingMovedMatchCandidates;
                    statusTimes.MatchingMoved += newStatusTimes.MatchingMoved;
                    statusTimes.SplittingChanges += newStatusTimes.SplittingChanges;
                }
                return changes;
            }
        }

        public static class SplitModifiedMovedChanges
        {
            /// <summary>
            /// Splits only when the change has Moved or LocallyMoved and also at least one of
            /// Changed, CheckedOut or Replaced. It mutates the input: those modified flags are
            /// removed from change and placed on the new entry. For example,
            /// Moved|Changed|CheckedOut leaves change as Moved and yields a modifiedChange of
            /// Changed|CheckedOut for the same path. OldPath and RemovedLvl are not set on the new
            /// entry.
            /// </summary>
            public static bool TrySplitChange(
                ChangeInfo change,
                out ChangeInfo modifiedChange)
            {
                modifiedChange = null;

                if (!ChangeTypesOperator.ContainsAny(
                        change.ChangeTypes, ChangeTypes.Moved | ChangeTypes.LocallyMoved))
                {
                    return false;
                }

                if (!ChangeTypesOperator.ContainsAny(
                        change.ChangeTypes, MODIFIED_PLUS_REPLACED_TYPES))
                {
                    return false;
                }

                // Takes the modified flags actually present on the change, so the new entry never
                // gets a flag the original lacked.
                ChangeTypes modifiedTypes =
                    ChangeTypesOperator.GetCommon(change.ChangeTypes, MODIFIED_PLUS_REPLACED_TYPES);

                change.ChangeTypes = ChangeTypesOperator.RemoveTypes(
                    change.ChangeTypes, modifiedTypes);

                modifiedChange = new ChangeInfo();
                modifiedChange.ChangeTypes = modifiedTypes;
                modifiedChange.Path = change.Path;
                modifiedChange.LocalInfo = change.LocalInfo;
                modifiedChange.Mount = change.Mount;
                modifiedChange.WkLocalInfo = change.WkLocalInfo;
                modifiedChange.RevInfo = change.RevInfo;
                modifiedChange.ReplacedRevInfo = change.ReplacedRevInfo;
                modifiedChange.DataType = change.DataType;
                modifiedChange.ClientXLink = change.ClientXLink;
                modifiedChange.XlinkParentMount = change.XlinkParentMount;

                return true;
            }

            /// <summary>
            /// Does nothing unless SplitModifiedMoved is enabled and the search includes moved
            /// types. Each qualifying entry stays at its index with its moved flags, and its
            /// modified twin is appended at the end of the list.
            /// </summary>
            internal static void Split(
                IList<ChangeInfo> changes,
                WorkspaceStatusOptions options,
                ChangeTypes typesToSearch,
                FileTypeChecker fileTypeChecker)
            {
                if (!OptionEnabled.Is(options, WorkspaceStatusOptions.SplitModifiedMoved))
                    return;

                if (!ChangeTypesOperator.ContainsAny(
                        typesToSearch, ChangeTypes.Moved | ChangeTypes.LocallyMoved))
                {
                    return;
                }

                // The count is taken before the loop, so appended entries are not visited again.
                // Each original entry is examined exactly once.
                int changesCount = changes.Count;
                for (int i = 0; i < changesCount; i++)
                {
                    ChangeInfo change = changes[i];
                    ChangeInfo modifiedChange;
                    if (!TrySplitChange(change, out modifiedChange))
                        continue;

                    changes.Add(modifiedChange);
                }
            }

            /// <summary>
            /// The flags treated as a modification when a moved change is split.
            /// </summary>
            const ChangeTypes MODIFIED_PLUS_REPLACED_TYPES =
                ChangeTypes.Changed | ChangeTypes.CheckedOut | ChangeTypes.Replaced;
        }

        /// <summary>
        /// Returns false when the base path is the workspace root, since any destination is then
        /// inside it. Otherwise it resolves the move destination and tests its client path. For
        /// example, with wkPath /wk, basePath /wk/src and a destination at /wk/doc/a.txt, the
        /// result is true. chgNode must be a moved node, because GetMovedDestination casts it.
        /// </summary>
        internal static bool IsMovedDstOutsideBasePath(
            TreeChangedNode chgNode, string basePath, string wkPath)
        {
            if (PathHelper.IsSamePath(basePath, wkPath))
                return false;

            TreeChangedNode destination = GetMovedDestination(chgNode);

            return !PathHelper.IsContainedOn(
                destination.GetClientPath(wkPath),
                basePath);
        }

        /// <summary>
        /// Turns a move-source flag into a plain move and keeps the other flags. For example,
        /// MovedSrc|Changed becomes Moved|Changed.
        /// </summary>
        internal static ChangeTypes ReplaceMovedSrcByMovedType(ChangeTypes types)
        {
            return ChangeTypesOperator.RemoveTypes(types, ChangeTypes.MovedSrc)
                | ChangeTypes.Moved;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException when the node is not a TreeMovedNode.
        /// </summary>
        internal static TreeMovedNode GetMovedDestination(TreeChangedNode srcMv)
        {
            return ((TreeMovedNode)srcMv).GetDestination();
        }

        /// <summary>
        /// Only when no type was found does a normal directory whose children are not present count
        /// as CheckedOut. Any non-empty types are returned unchanged.
        /// </summary>
        internal static ChangeTypes CheckOutOfDateStructureNode(
            ChangeTypes types, TreeChangedNode chgNode)
        {
            if (ChangeTypesOperator.IsEmpty(types) && IsOutOfDateStructureNode(chgNode))
            {
                types |= ChangeTypes.CheckedOut; 
            }

            return types;
        }

        /// <summary>
        /// Keeps the flags of types that the search asked for.
        /// </summary>
        internal static ChangeTypes GetNeededTypes(ChangeTypes types, ChangeTypes typesToSearch)
        {
            return ChangeTypesOperator.GetCommon(types, typesToSearch);
        }

        /// <summary>
        /// The argument order matters: the search mask is checked for any of the node's flags.
        /// </summary>
        internal static bool IsAnyTypeNeeded(ChangeTypes types, ChangeTypes typesToSearch)
        {
            return ChangeTypesOperator.ContainsAny(typesToSearch, types);
        }

        /// <summary>
        /// The on-disk state decides when the item exists. A missing item falls back to its
        /// revision type, and a missing item with no revision is treated as not a directory.
        /// </summary>
        internal static bool IsDirectory(FsNode fsNode, RevisionInfo revInfo)
        {
            if (!fsNode.IsMissing)
                return fsNode.IsDir;

            if (revInfo == null)
                return false;

            return revInfo.Type == EnumRevisionType.enDirectory;
        }

        internal static class OptionEnabled
        {
            /// <summary>
            /// Every bit of option must be set, so a multi-bit option that is only partly set
            /// counts as disabled. An option value of zero always returns true.
            /// </summary>
            internal static bool Is(
                WorkspaceStatusOptions options,
                WorkspaceStatusOptions option)
            {
                return (options & option) == option;
            }
        }

        internal static class Cloaked
        {
            /// <summary>
            /// A null filter means nothing is cloaked, and no time is recorded then. Otherwise the
            /// check is timed in Environment.TickCount milliseconds and added to the cloaked-types
            /// timer.
            /// </summary>
            internal static bool Is(string path, ICloakedFilter cloakedFilter)
            {
                if (cloakedFilter == null)
                    return false;

                int startTime = Environment.TickCount;

                bool is_cloaked = cloakedFilter.IsCloaked(path);

                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerGetCloakedTypes, startTime);

                return is_cloaked;
            }
        }

        internal static class GetChangeTypes
        {
            /// <summary>
            /// Cloaked is decided from the path alone, so a null node yields just Cloaked or None.
            /// Added and Deleted return at once and never gain CheckedOut or Replaced. Statuses not
            /// listed in the switch add nothing there but still reach the checkout and replace
            /// tests. For example, a checked-out file that is a move destination yields
            /// Moved|CheckedOut.
            /// </summary>
            internal static ChangeTypes Get(
                string path, TreeChangedNode chgNode, Xlink wkXlink, ICloakedFilter cloakedFilter)
            {
                ChangeTypes types = ChangeTypes.None;

                if (Cloaked.Is(path, cloakedFilter))
                    types |= ChangeTypes.Cloaked;

                if (chgNode == null)
                    return types;

                switch (chgNode.Status)
                {
                    case TreeNodeStatus.Added:
                	    types |= ChangeTypes.Added;
                        return types;
                    case TreeNodeStatus.Copied:
                        // A simple copy is reported as WkCopied and any other copy as WkBranched.
                        types |= chgNode.SimpleCopied ? ChangeTypes.WkCopied :
                            ChangeTypes.WkBranched;
                        break;
                    case TreeNodeStatus.Deleted:
                	    types |= ChangeTypes.Deleted;
                        return types;
                    case TreeNodeStatus.MovedDst:
                        types |= ChangeTypes.Moved;
                        break;
                    case TreeNodeStatus.MovedSrc:
                        types |= ChangeTypes.MovedSrc;
                        break;
                }

                if (IsCheckedout(chgNode, wkXlink))
                {
                	types |= ChangeTypes.CheckedOut;
                }

                if (chgNode.Replaced)
                {
                    types |= ChangeTypes.Replaced;
                }

                return types;
            }

            /// <summary>
            /// Added nodes never count as checked out. A checked-out file always counts. A
            /// checked-out directory counts only if it is a changed xlink, a replaced fs-protection
            /// node, or has no children.
            /// </summary>
            static bool IsCheckedout(TreeChangedNode chgNode, Xlink wkXlink)
            {
                if (!chgNode.CheckedOut)
                    return false;

                if (chgNode.Added)
                    return false;

                if (IsChangedXlink(chgNode, wkXlink))
                    return true;

                if (!chgNode.IsDirectory())
                    return true;

                if (chgNode.IsReplacedFsProtection)
                    return true;

                return !chgNode.HasChildren;
            }

            /// <summary>
            /// Needs both an xlinked node and a workspace xlink to compare against. Otherwise the
            /// xlink is not considered changed.
            /// </summary>
            static bool IsChangedXlink(TreeChangedNode chgNode, Xlink wkXlink)
            {
                if (!chgNode.Xlinked)
                    return false;

                if (wkXlink == null)
                    return false;

                return XlinkChangedChecker.IsChanged(chgNode.Xlink, wkXlink);
            }
        }

        internal static class TypesToSearch
        {
            /// <summary>
            /// Builds the search mask by OR-ing one flag per enabled option. For example,
            /// FindAdded|FindChanged gives Added|Changed.
            /// </summary>
            internal static ChangeTypes Get(WorkspaceStatusOptions options)
            {
                ChangeTypes types = ChangeTypes.None;

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindAdded))
                {
                    types |= ChangeTypes.Added;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindCheckouts))
                {
                    types |= ChangeTypes.CheckedOut;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindCopied))
                {
                    types |= ChangeTypes.Copied;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindReplaced))
                {
                    types |= ChangeTypes.Replaced;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindDeleted))
                {
                    types |= ChangeTypes.Deleted;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindMoved))
                {
                    types |= ChangeTypes.Moved;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindChanged))
                {
                    types |= ChangeTypes.Changed;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindLocallyDeleted))
                {
                    types |= ChangeTypes.LocallyDeleted;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindPrivates))
                {
                    types |= ChangeTypes.Private;
                }

                // Enabling CalculateLocalMoves alone also searches Moved, LocallyDeleted and
                // Private, besides LocallyMoved.
                if (OptionEnabled.Is(options, WorkspaceStatusOptions.CalculateLocalMoves))
                {
                    types |= ChangeTypes.LocallyMoved;
                    types |= ChangeTypes.Moved;
                    types |= ChangeTypes.LocallyDeleted;
                    types |= ChangeTypes.Private;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindDirWithChanges))
                {
                    types |= ChangeTypes.DirWithChanges;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.ShowIgnored))
                {
                    types |= ChangeTypes.Ignored;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.ShowCloaked))
                {
                    types |= ChangeTypes.Cloaked;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.ShowHiddenChanges))
                {
                    types |= ChangeTypes.HiddenChanged;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.ShowUpToDate))
                {
                    types |= ChangeTypes.UpToDate;
                }

                if (OptionEnabled.Is(options, WorkspaceStatusOptions.FindMovedSrcAlone))
                    types |= ChangeTypes.MovedSrc;

                return types;
            }
        }

        /// <summary>
        /// A null node is never out of date. Otherwise the node must be a normal directory with no
        /// children.
        /// </summary>
        static bool IsOutOfDateStructureNode(TreeChangedNode chgNode)
        {
            return chgNode != null &&
                chgNode.Normal &&
                chgNode.IsDirectory() &&
                !chgNode.HasChildren;
        }

        /// <summary>
        /// Returns null when the workspace has no internal changes tree. The client path is
        /// converted to a repository path before the lookup. The as-cast also yields null when the
        /// node found is not a TreeChangedNode.
        /// </summary>
        internal static TreeChangedNode GetTreeChangedNode(
            WorkspaceInfo wkInfo, string path, IWorkspaceTreeHandler treeHandler)
        {
            TreeChangedNode internalChgTree =
                treeHandler.UnsafeGetInternalChangesTree(wkInfo);

            if (internalChgTree == null)
                return null;

            string cmPath = WorkspacePath.ClientToCM(path, wkInfo.ClientPath);

            return TreeWalker.GetNodeForPath(cmPath, internalChgTree) as TreeChangedNode;
        }
	
        /// <summary>
        /// All overloads end in the ten-argument Create, which builds the ChangeInfo. The others
        /// only choose which revision, local info and xlink to pass.
        /// </summary>
        internal static class CreateChange
        {
            /// <summary>
            /// Overload resolution sends this call to the overload that takes mount sixth. That
            /// overload forwards with a null revision, local info and xlink, so DataType comes from
            /// the disk node and fileTypeChecker.
            /// </summary>
            internal static ChangeInfo Create(
                string path,
                ChangeTypes types,
                FsNode fsNode,
                MountPointWithPath mount,
                int removedLvl,
                WorkspaceInfo wkInfo,
                FileTypeChecker fileTypeChecker)
            {
                return Create(path, types, fsNode,
                    null, null, mount, null, null, removedLvl, wkInfo, fileTypeChecker);
            }

            internal static ChangeInfo Create(
                string path,
                ChangeTypes types,
                FsNode fsNode,
                RevisionInfo wkRevInfo,
                FileLocalInfo wkLocalInfo,
                ClientXlink wkXlink,
                TreeChangedNode chgNode,
                MountPointWithPath mount,
                MountPointWithPath parentMount,
                int removedLvl,
                WorkspaceInfo wkInfo,
                FileTypeChecker fileTypeChecker)
            {
                ChangeInfo change;

                // Workspace data is used when there is a workspace revision or xlink, or when
                // there is no change node. Otherwise the change node's revision and xlink are
                // used, without local info.
                if (wkRevInfo != null || wkXlink != null || chgNode == null)
                {
                    change = Create(
                        path, types, fsNode, wkRevInfo,
                        wkLocalInfo, wkXlink,
                        mount, parentMount, removedLvl,
                        wkInfo, fileTypeChecker);
                }
                else
                {
                    change = Create(
                        path, types, fsNode, chgNode.RevInfo, null,
                        mount, chgNode.ClientXLink, parentMount,
                        removedLvl, wkInfo, fileTypeChecker);
                }

                // ReplacedRevInfo is filled only when Replaced is among the types and a change
                // node exists.
                if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Replaced) && chgNode != null)
                {
                    change.ReplacedRevInfo = chgNode.ReplacedRevInfo;
                }

                // For a move, chgNode is cast to TreeMovedNode, which throws if it is another node
                // type. OldPath becomes the workspace path of the move source.
                if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Moved) && chgNode != null)
                {
                    TreeChangedNode src = ((TreeMovedNode)chgNode).GetSource();

                    change.OldPath = GetPathFromNode(src, wkInfo);
                }
                
                return change;
            }

            internal static ChangeInfo Create(
                string path,
                ChangeTypes types,
                FsNode fsNode,
                RevisionInfo wkRevInfo,
                FileLocalInfo wkLocalInfo,
                ClientXlink xlink,
                MountPointWithPath mount,
                MountPointWithPath parentMount,
                int removedLvl,
                WorkspaceInfo wkInfo,
                FileTypeChecker fileTypeChecker)
            {
                // Without a workspace revision it falls back to the minimal overload, so the local
                // info, xlink and parent mount passed here are not carried over.
                if (wkRevInfo == null)
                {
                    return Create(path, types, fsNode, mount, removedLvl, wkInfo, fileTypeChecker);
                }

                ChangeInfo change = Create(
                        path, types, fsNode,
                        wkRevInfo, wkLocalInfo, mount,
                        xlink, parentMount, removedLvl, fileTypeChecker);

                return change;
            }

            internal static ChangeInfo Create(
                string path,
                ChangeTypes types,
                FsNode fsNode,
                RevisionInfo revInfo,
                FileLocalInfo wkLocalInfo,
                MountPointWithPath mount,
                ClientXlink xlink,
                MountPointWithPath xlinkParentMount,
                int removedLvl,
                WorkspaceInfo wkInfo,
                FileTypeChecker fileTypeChecker)
            {
                return Create(path, types, fsNode, revInfo, wkLocalInfo, mount,
                    xlink, xlinkParentMount, removedLvl, fileTypeChecker);
            }

            /// <summary>
            /// RemovedLvl is stored only for LocallyDeleted changes. The xlink and its parent mount
            /// are set only when an xlink is given, so both stay unset otherwise.
            /// </summary>
            internal static ChangeInfo Create(
                string path,
                ChangeTypes types,
                FsNode fsNode,
                RevisionInfo revInfo,
                FileLocalInfo wkLocalInfo,
                MountPointWithPath mount,
                ClientXlink xlink,
                MountPointWithPath xlinkParentMount,
                int removedLvl,
                FileTypeChecker fileTypeChecker)
            {
                ChangeInfo change = new ChangeInfo();
                change.ChangeTypes = types;
                change.Path = path;
                change.LocalInfo = fsNode;
                change.Mount = mount;
                change.WkLocalInfo = wkLocalInfo;
                change.RevInfo = revInfo;
                change.DataType = GetDataType(path, fsNode, revInfo, fileTypeChecker);

                if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.LocallyDeleted))
                    change.RemovedLvl = removedLvl;

                if (xlink == null)
                    return change;

                change.ClientXLink = xlink;
                change.XlinkParentMount = xlinkParentMount;

                return change;
            }

            /// <summary>
            /// Converts the node's repository path into a client path under the workspace root,
            /// using the separator that the workspace path uses.
            /// </summary>
            static string GetPathFromNode(TreeChangedNode node, WorkspaceInfo wkInfo)
            {
                return WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo.ClientPath,
                    node.GetCmPath(),
                    WorkspacePath.GetDirectorySeparator(wkInfo.ClientPath));
            }

            static MountPointWithPath GetMountPointFromPath(
                string path, 
                WorkspaceInfo wkInfo,
                IWorkspaceTreeHandler treeHandler)
            {
                return treeHandler.GetMountPointFromCmPath(
                    wkInfo, WorkspacePath.ClientToCM(path, wkInfo.ClientPath));
            }

            /// <summary>
            /// A revision's type takes priority, refined through RevisionType.GetType with the path
            /// and checker. Without a revision, fsNode must not be null: directory and symlink are
            /// checked first, and any other item is classed binary or text by fileTypeChecker.
            /// </summary>
            static EnumRevisionType GetDataType(
                string path,
                FsNode fsNode,
                RevisionInfo revInfo,
                FileTypeChecker fileTypeChecker)
            {
                if (revInfo != null)
                    return RevisionType.GetType(path, revInfo.Type, fileTypeChecker);

                if (fsNode.IsDir)
                    return EnumRevisionType.enDirectory;
                
                if (fsNode.IsSymlink)
                    return EnumRevisionType.enSymLink;

                return fileTypeChecker.IsBinary(path, false) ?
                    EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile;
            }
        }

        /// <summary>
        /// A null node counts as having no children.
        /// </summary>
        internal static bool HasChildren(WorkspaceTreeNode wkNode)
        {
            return wkNode != null && wkNode.HasChildren;
        }

        /// <summary>
        /// A transformed non-xlink node always resolves its own mount from its path. Other
        /// non-xlink nodes inherit parentMount and resolve from the path only when there is none.
        /// An xlink with no parent also resolves from its path. Otherwise a mount is built from the
        /// xlink's GUID combined with the parent mount id, the xlink's repository spec and the
        /// item's repository path.
        /// </summary>
        internal static MountPointWithPath GetMountPoint(
            string path,
            TreeChangedNode chgNode,
            WorkspaceTreeNode wkNode,
            MountPointWithPath parentMount,
            IWorkspaceTreeHandler treeHandler,
            WorkspaceInfo wkInfo)
        {
            if (!IsXlink(chgNode, wkNode))
            {
                if (IsTransformedNode(chgNode, wkNode))
                    return GetMountPointFromPath(path, treeHandler, wkInfo);

                return parentMount ?? GetMountPointFromPath(path, treeHandler, wkInfo);
            }

            if (parentMount == null)
                return GetMountPointFromPath(path, treeHandler, wkInfo);

            // The change node's xlink is used when that node is xlinked. Otherwise the xlink is
            // read from the workspace node.
            ClientXlink xlink = chgNode != null && chgNode.Xlinked ? chgNode.ClientXLink :
                XlinkWorkspaceTreeNode.GetXlink(wkNode);

            return new MountPointWithPath(
                MountPointId.BuildForXlink(xlink.GUID, parentMount.Id),
                xlink.RepSpec,
                WorkspacePath.ClientToCM(path, wkInfo.ClientPath));
        }

        /// <summary>
        /// With processSymlinks set, the path goes through the platform's symlink resolution, and
        /// otherwise through its plain path normalisation.
        /// </summary>
        internal static string GetFixedPath(string path, bool processSymlinks)
        {
            if (processSymlinks)
                return Platform.GetSymLinkPath(path);

            return Platform.GetPath(path);
        }

        /// <summary>
        /// The change node is checked first, and the workspace node is consulted only when the
        /// change node does not flag a transform.
        /// </summary>
        static bool IsTransformedNode(TreeChangedNode chgNode, WorkspaceTreeNode wkNode)
        {
            if (chgNode != null && chgNode.IsTransformed)
                return true;

            if (wkNode == null)
                return false;

            return TransformedWorkspaceTreeNode.IsTransformedNode(wkNode);
        }

        /// <summary>
        /// Same order as IsTransformedNode: a change node marked xlinked wins, then the workspace
        /// node is tested.
        /// </summary>
        static bool IsXlink(TreeChangedNode chgNode, WorkspaceTreeNode wkNode)
        {
            if (chgNode != null && chgNode.Xlinked)
                return true;

            if (wkNode == null)
                return false;

            return XlinkWorkspaceTreeNode.IsXlinkWkNode(wkNode);
        }

        /// <summary>
        /// Converts the client path to a repository path relative to the workspace root and asks
        /// the tree handler for the mount that contains it.
        /// </summary>
        static MountPointWithPath GetMountPointFromPath(
            string path, IWorkspaceTreeHandler treeHandler, WorkspaceInfo wkInfo)
        {
            return treeHandler.GetMountPointFromCmPath(
                wkInfo, WorkspacePath.ClientToCM(path, wkInfo.ClientPath));
        }
    }
}
