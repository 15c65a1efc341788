/*
 * Turns a merge result into a two-level tree: categories of merge changes, each holding the
 * changes of one kind, with sorting, filtering, checked-path collection and filling of authors and
 * comments. Both public builders go through BuildTree. BuildTree fills eight lists through
 * FillMergeChangeInfos, which recurses into resolved writable xlink conflicts, then adds one
 * category per non-empty list in a fixed order. Filter sets mFilteredCategories, and GetNodes
 * prefers that list over mCategories. Sort, ResolveUserNames and ResolveComments walk mCategories,
 * so they reach categories the filter currently hides. ResolveComments first hands the resolver
 * the changeset ids of each repository as a batch, then asks for each change's changeset one by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangesTree : ITreeSortable, IPlasticTree
    {
        /// <summary>
        /// Gives the resolution text shown for a directory conflict; it is called once per
        /// directory conflict while the tree is built.
        /// </summary>
        public interface IGetConflictResolution
        {
            string GetConflictResolution(DirectoryConflict conflict);
        }

        /// <summary>
        /// Turns a revision owner's SEID on a given server into a display name, for
        /// ResolveUserNames.
        /// </summary>
        public interface IResolveUserName
        {
            string GetUserNameFromSEID(string server, SEID seid);
        }

        public class ResolveUserName : IResolveUserName
        {
            string IResolveUserName.GetUserNameFromSEID(
                string server, SEID seid)
            {
                return UserInfo.Get().GetNameFromSeidOnServer(server, seid);
            }
        }

        /// <summary>
        /// Looks at mCategories, not the filtered list, so a tree whose filter hides every category
        /// is still not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return mCategories.Count == 0;
        }

        /// <summary>
        /// True when the tree was built with a checked state manager, or through
        /// BuildCheckableTreeForTesting; BuildTree passes the same flag to every category it
        /// creates.
        /// </summary>
        public bool IsCheckable()
        {
            return mIsCheckable;
        }

        public static MergeChangesTree BuildEmptyForTesting()
        {
            return new MergeChangesTree();
        }

        /// <summary>
        /// Skips BuildTree, so categories keep the order given and empty ones are not dropped.
        /// </summary>
        public static MergeChangesTree BuildForTesting(
            params MergeChangesCategory[] categories)
        {
            MergeChangesTree result = new MergeChangesTree();

            result.mCategories.AddRange(categories);

            return result;
        }

        public static MergeChangesTree BuildCheckableTreeForTesting(
           params MergeChangesCategory[] categories)
        {
            MergeChangesTree result = BuildForTesting(categories);
            result.mIsCheckable = true;
            return result;
        }

        /// <summary>
        /// Walks the visible nodes, so changes in categories hidden by the active filter are never
        /// returned even if checked. The HashSet keeps a path once when several changes share it,
        /// and the order of the returned list is not tied to the tree order.
        /// </summary>
        public List<string> GetCheckedPaths()
        {
            HashSet<string> result = new HashSet<string>();

            foreach (MergeChangesCategory category in GetNodes())
            {
                foreach (MergeChangeInfo changeInfo in category.GetChanges())
                {
                    bool? check = CheckedItems.GetIsCheckedValue(changeInfo);

                    // GetValueOrDefault gives false for null, so only an explicit true passes;
                    // false and null both skip the change.
                    if (!check.GetValueOrDefault() || check == null)
                        continue;

                    string path = changeInfo.GetPath();
                    if (!result.Contains(path))
                        result.Add(path);
                }
            }

            return result.ToList();
        }

        /// <summary>
        /// Returns the live list, not a copy; mFilteredCategories is non-null only while a
        /// non-empty filter is applied.
        /// </summary>
        public List<MergeChangesCategory> GetNodes()
        {
            if (mFilteredCategories != null)
                return mFilteredCategories;

            return mCategories;
        }

        /// <summary>
        /// Returns the first visible category of that type, or null when none exists or the filter
        /// hid it; BuildTree creates at most one category per type.
        /// </summary>
        public MergeChangesCategory GetCategory(MergeChangesCategory.Type type)
        {
            foreach (MergeChangesCategory category in GetNodes())
            {
                if (category.CategoryType == type)
                    return category;
            }

            return null;
        }

        /// <summary>
        /// Sorts every category, including hidden ones, so clearing the filter later shows them
        /// already in this order. A category with more than 10000 children uses the fast text
        /// comparer: 10000 children get the standard comparer, 10001 get the fast one. Both
        /// comparers are cached and re-set for each call.
        /// </summary>
        public void Sort(string key, bool bAscending)
        {
            // TickCount is in milliseconds and is used only to time the sort for the debug log.
            int dStart = System.Environment.TickCount;

            foreach (var category in mCategories)
            {
                IComparer<MergeChangeInfo> comparer = category.GetChildrenCount() > 10000 ?
                    GetFastComparer(key, bAscending) :
                    GetStandardComparer(key, bAscending);

                category.SortChildren(comparer);
            }

            mLog.DebugFormat("Merge changes tree sorted ({0}) in {1} ms.",
                key, System.Environment.TickCount - dStart);
        }

        /// <summary>
        /// An empty filter drops the filtered list but still passes the filter to every category so
        /// each can update its children. A non-empty filter rebuilds mFilteredCategories with only
        /// the categories that keep at least one child.
        /// </summary>
        public void Filter(
            Filter filter,
            List<string> columnNames)
        {
            MergeChangesCategory filteredCategory;

            if (filter.IsEmpty)
            {
                mFilteredCategories = null;

                foreach (MergeChangesCategory category in mCategories)
                {
                    filteredCategory = category;
                    filteredCategory.ApplyFilter(filter, columnNames);
                }

                return;
            }

            mFilteredCategories = new List<MergeChangesCategory>();

            foreach (MergeChangesCategory category in mCategories)
            {
                // filteredCategory refers to the same object as category, so ApplyFilter changes
                // the category held in mCategories too.
                filteredCategory = category;
                filteredCategory.ApplyFilter(filter, columnNames);

                // The count is read after ApplyFilter, so it reflects what the filter kept.
                if (filteredCategory.GetChildrenCount() > 0)
                    mFilteredCategories.Add(filteredCategory);
            }
        }

        /// <summary>
        /// The merge view passes its checked state manager, so the tree is checkable when that
        /// manager is non-null, and isIncomingMerge is false, so discarded conflicts are included.
        /// </summary>
        public static MergeChangesTree BuildForMergeView(
            MergeViewCheckedStateManager checkedStateManager,
            RepId repId,
            MergeTreeResult resultConflicts,
            IGetConflictResolution getConflictResolution,
            MountPointWithPath mount,
            bool isCherrypickMerge)
        {
            return BuildTree(
                checkedStateManager, repId, resultConflicts, getConflictResolution,
                mount, false, isCherrypickMerge);
        }

        /// <summary>
        /// With no checked state manager the tree is not checkable; isIncomingMerge true leaves out
        /// the discarded-conflict warnings, and cherrypick is always false here.
        /// </summary>
        public static MergeChangesTree BuildForIncomingChangesView(
            RepId repId,
            MergeTreeResult resultConflicts,
            IGetConflictResolution getConflictResolution,
            MountPointWithPath mount)
        {
            return BuildTree(
                null, repId, resultConflicts, getConflictResolution, mount, true, false);
        }

        /// <summary>
        /// Counts the changes that carry a directory conflict marked resolved. For example, three
        /// directory-conflict changes with two resolved give 2; changes without a directory
        /// conflict are skipped.
        /// </summary>
        public static int GetSolvedDirectoryConflictsCount(MergeChangesCategory category)
        {
            var conflictsCounter = 0;
            foreach (var changeInfo in category.GetChanges())
            {
                if (changeInfo.DirectoryConflict == null)
                    continue;

                if (changeInfo.DirectoryConflict.IsResolved())
                    conflictsCounter++;
            }

            return conflictsCounter;
        }

        int IPlasticTree.GetNodesCount()
        {
            return GetNodes().Count;
        }

        List<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            // Builds a new list on each call, so changes to the returned list do not reach the
            // tree.
            return GetNodes().Cast<IPlasticTreeNode>().ToList();
        }

        void IPlasticTree.Filter(
            Filter filter,
            List<string> columnNames)
        {
            Filter(filter, columnNames);
        }

        /// <summary>
        /// Builds the tree from a merge result. The lists are gathered first and turned into
        /// categories afterwards, so changes from nested xlinks join the same categories as
        /// top-level changes.
        /// </summary>
        static MergeChangesTree BuildTree(
            MergeViewCheckedStateManager checkedStateManager,
            RepId repId,
            MergeTreeResult resultConflicts,
            IGetConflictResolution getConflictResolution,
            MountPointWithPath mount,
            bool isIncomingMerge,
            bool isCherrypickMerge)
        {
            MergeChangesTree result = new MergeChangesTree();

            // A null merge result gives an empty tree that is also not checkable, because the flag
            // is set only further down.
            if (resultConflicts == null)
                return result;

            List<MergeChangeInfo> directoryConflicts = new List<MergeChangeInfo>();
            List<MergeChangeInfo> fileConflicts = new List<MergeChangeInfo>();
            List<MergeChangeInfo> filesModifiedOnSource = new List<MergeChangeInfo>();
            List<MergeChangeInfo> fsProtectionsModifiedOnSource = new List<MergeChangeInfo>();
            List<MergeChangeInfo> moved = new List<MergeChangeInfo>();
            List<MergeChangeInfo> deleted = new List<MergeChangeInfo>();
            List<MergeChangeInfo> added = new List<MergeChangeInfo>();
            List<MergeChangeInfo> discardedConflicts = new List<MergeChangeInfo>();

            // The xlink argument is null at the top level; the recursion passes the owning xlink
            // conflict instead.
            FillMergeChangeInfos(
                checkedStateManager, repId, resultConflicts, getConflictResolution,
                mount, null, isIncomingMerge, isCherrypickMerge, ref directoryConflicts, ref fileConflicts,
                ref filesModifiedOnSource, ref fsProtectionsModifiedOnSource, ref moved,
                ref deleted, ref added, ref discardedConflicts);

            // This must be set before the categories are created, because each category receives
            // the flag in its constructor.
            result.mIsCheckable = checkedStateManager != null;

            // Only non-empty lists become categories, in this order: directory conflicts, file
            // conflicts, changed, protection changes, moved, deleted, added, discarded conflicts.
            if (directoryConflicts.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.DirectoryConflicts, isIncomingMerge,
                    directoryConflicts, result.mIsCheckable));
            }

            if (fileConflicts.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.FileConflicts, isIncomingMerge,
                    fileConflicts, result.mIsCheckable));
            }

            if (filesModifiedOnSource.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.Changed, isIncomingMerge,
                    filesModifiedOnSource, result.mIsCheckable));
            }

            if (fsProtectionsModifiedOnSource.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.FsProtectionChanged, isIncomingMerge,
                    fsProtectionsModifiedOnSource, result.mIsCheckable));
            }

            if (moved.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.Moved, isIncomingMerge,
                    moved, result.mIsCheckable));
            }

            if (deleted.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.Deleted, isIncomingMerge,
                    deleted, result.mIsCheckable));
            }

            if (added.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.Added, isIncomingMerge,
                    added, result.mIsCheckable));
            }

            if (discardedConflicts.Count > 0)
            {
                result.mCategories.Add(new MergeChangesCategory(
                    MergeChangesCategory.Type.DiscardedConflicts, isIncomingMerge,
                    discardedConflicts, result.mIsCheckable));
            }

            return result;
        }

        /// <summary>
        /// Covers all categories, hidden or not. A change with no revision or no owner keeps its
        /// author unset. The server comes from each change's own mount, so changes inside an xlink
        /// are resolved against the xlink's repository server. The resolver is called once per
        /// change, with no caching here.
        /// </summary>
        public void ResolveUserNames(IResolveUserName resolveUserName)
        {
            foreach (MergeChangesCategory category in mCategories)
            {
                foreach (MergeChangeInfo mergeChangeInfo in category.GetChanges())
                {
                    RevisionInfo revision = mergeChangeInfo.GetRevision();
                    if (revision == null || revision.Owner == null)
                        continue;

                    mergeChangeInfo.SetAuthor(resolveUserName.GetUserNameFromSEID(
                        mergeChangeInfo.GetMount().RepSpec.Server, revision.Owner));
                }
            }
        }

        /// <summary>
        /// The batch call per repository runs before FillComments reads each change's changeset.
        /// </summary>
        public void ResolveComments(IResolveChangeset resolveChangeset)
        {
            Dictionary<RepositorySpec, List<long>> changesetIdsByRepository =
                GetChangesetIdsByRepository(mCategories);

            foreach (KeyValuePair<RepositorySpec, List<long>> entry in changesetIdsByRepository)
                resolveChangeset.ResolveChangesetsIfNeeded(entry.Key, entry.Value);

            FillComments(mCategories, resolveChangeset);
        }

        /// <summary>
        /// Appends to the caller's lists rather than creating new ones, so every level of xlink
        /// recursion adds into the same eight lists. repId limits which directory conflicts are
        /// taken, and mount and xlink are stored on each change created at this level.
        /// </summary>
        private static void FillMergeChangeInfos(
            MergeViewCheckedStateManager checkedStateManager,
            RepId repId,
            MergeTreeResult conflicts,
            IGetConflictResolution getConflictResolution,
            MountPointWithPath mount,
            ClientWritableXlinkConflict xlink,
            bool isIncomingMerge,
            bool isCherrypickMerge,
            ref List<MergeChangeInfo> directoryConflicts,
            ref List<MergeChangeInfo> fileConflicts,
            ref List<MergeChangeInfo> filesModifiedOnSource,
            ref List<MergeChangeInfo> fsProtectionsModifiedOnSource,
            ref List<MergeChangeInfo> moved,
            ref List<MergeChangeInfo> deleted,
            ref List<MergeChangeInfo> added,
            ref List<MergeChangeInfo> discardedConflicts)
        {
            // GetDirectoryConflicts returns only conflicts of this repId, skips resolved writable
            // xlink conflicts and gives an ordered list; the resolution text is looked up for each
            // of them.
            foreach (DirectoryConflict conflict in
                     GetDirectoryConflicts(repId, conflicts))
            {
                directoryConflicts.Add(new MergeChangeInfo(
                        mount,
                        conflict,
                        xlink,
                        getConflictResolution.GetConflictResolution(conflict),
                        MergeChangesCategory.Type.DirectoryConflicts,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            // FileConflicts is iterated as object and cast, so an element of another type throws
            // InvalidCastException.
            foreach (object conflictObj in conflicts.FileConflicts)
            {
                FileConflict conflict = (FileConflict)conflictObj;

                fileConflicts.Add(new MergeChangeInfo(
                        mount,
                        conflict,
                        MergeChangesCategory.Type.FileConflicts,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            foreach (object conflictObj in conflicts.FilesModifiedOnSource)
            {
                FileConflict conflict = (FileConflict)conflictObj;

                filesModifiedOnSource.Add(new MergeChangeInfo(
                        mount,
                        conflict,
                        MergeChangesCategory.Type.Changed,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            foreach (Difference diff in conflicts.FSProtectionsToApply)
            {
                fsProtectionsModifiedOnSource.Add(new MergeChangeInfo(
                        mount,
                        diff,
                        MergeChangesCategory.Type.FsProtectionChanged,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            foreach (Difference diff in conflicts.MovesToApply)
            {
                moved.Add(new MergeChangeInfo(
                        mount,
                        diff,
                        MergeChangesCategory.Type.Moved,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            foreach (Difference diff in conflicts.DeletesToApply)
            {
                deleted.Add(new MergeChangeInfo(
                        mount,
                        diff,
                        MergeChangesCategory.Type.Deleted,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            foreach (Difference diff in conflicts.AddsToApply)
            {
                added.Add(new MergeChangeInfo(
                        mount,
                        diff,
                        MergeChangesCategory.Type.Added,
                        isIncomingMerge,
                        isCherrypickMerge,
                        checkedStateManager));
            }

            // Incoming-changes trees never receive discarded-conflict entries, at any xlink depth.
            if (!isIncomingMerge)
            {
                FillMergeChangeInfosForDiscardedConflicts(
                    checkedStateManager,
                    conflicts, mount, discardedConflicts, isIncomingMerge, isCherrypickMerge);
            }

            foreach (ClientWritableXlinkConflict writableXlinkConflict in
                     conflicts.WritableXlinkConflicts)
            {
                // The xlink mount is built before the resolution check, so it is also computed for
                // conflicts that are then skipped.
                MountPointWithPath xlinkMount =
                    XlinkMountPointBuilder.BuildXlinkMountPointWithServerPath(
                        writableXlinkConflict, mount);

                // An unresolved xlink conflict, or one with no merge result, is not expanded;
                // IsHidden leaves the unresolved ones in the directory conflict list, where they
                // still appear.
                if (!writableXlinkConflict.IsResolved() ||
                    writableXlinkConflict.XlinkMergeResult == null ||
                    writableXlinkConflict.XlinkMergeResult.ResultConflicts == null)
                    continue;

                // Recurses with the xlink source repository id and mount, so the depth follows how
                // deeply xlinks nest.
                FillMergeChangeInfos(
                    checkedStateManager,
                    writableXlinkConflict.XlinkMergeSource.repInfo.Id,
                    writableXlinkConflict.XlinkMergeResult.ResultConflicts,
                    getConflictResolution,
                    xlinkMount,
                    writableXlinkConflict,
                    isIncomingMerge,
                    isCherrypickMerge,
                    ref directoryConflicts,
                    ref fileConflicts,
                    ref filesModifiedOnSource,
                    ref fsProtectionsModifiedOnSource,
                    ref moved,
                    ref deleted,
                    ref added,
                    ref discardedConflicts);
            }
        }

        /// <summary>
        /// Copies the unsolved and solved lists because GetSortedDirectoryConflicts removes matched
        /// entries from them.
        /// </summary>
        static List<DirectoryConflict> GetDirectoryConflicts(
            RepId repId, MergeTreeResult conflicts)
        {
            List<DirectoryConflict> result = new List<DirectoryConflict>();
            List<MergeConflict> unsolved = new List<MergeConflict>(
                conflicts.GetUnsolvedDirectoryConflicts());
            List<MergeConflict> solved = new List<MergeConflict>(
                conflicts.GetSolvedDirectoryConflicts());

            result.AddRange(GetSortedDirectoryConflicts(
                repId, conflicts, unsolved, solved));

            return result;
        }

        /// <summary>
        /// Orders conflicts as GetAllDirectoryConflicts lists them, then appends conflicts found
        /// only in the unsolved list and then only in the solved list. For example, all = [A, B],
        /// unsolved = [B, C] and solved = [A] give A, then B, then the leftover C. A conflict found
        /// in both lists is added twice.
        /// </summary>
        static List<DirectoryConflict> GetSortedDirectoryConflicts(
            RepId repId, MergeTreeResult conflicts,
            List<MergeConflict> unsolved, List<MergeConflict> solved)
        {
            List<DirectoryConflict> result = new List<DirectoryConflict>();

            foreach (DirectoryConflict conflict in conflicts.GetAllDirectoryConflicts())
            {
                if (IsHidden(conflict))
                    continue;

                if (!conflict.GetRepId().Equals(repId))
                    continue;

                // IndexOf matches with Equals, and removing the match means the leftover loops
                // below see only conflicts missing from the full list.
                int unresolvedIndex = unsolved.IndexOf(conflict);
                if (unresolvedIndex > -1)
                {
                    result.Add(conflict);
                    unsolved.RemoveAt(unresolvedIndex);
                }

                int resolvedIndex = solved.IndexOf(conflict);
                if (resolvedIndex > -1)
                {
                    result.Add(conflict);
                    solved.RemoveAt(resolvedIndex);
                }
            }

            // Leftover unsolved conflicts are added without the hidden and repository checks that
            // leftover solved ones go through.
            foreach (MergeConflict conflictObj in unsolved)
            {
                DirectoryConflict conflict = (DirectoryConflict)conflictObj;
                result.Add(conflict);
            }

            foreach (MergeConflict conflictObj in solved)
            {
                DirectoryConflict conflict = (DirectoryConflict)conflictObj;
                if (IsHidden(conflict))
                    continue;

                if (!conflict.GetRepId().Equals(repId))
                    continue;

                result.Add(conflict);
            }

            return result;
        }

        /// <summary>
        /// A resolved writable xlink conflict is hidden because its inner changes are listed
        /// through the recursion in FillMergeChangeInfos; unresolved xlink conflicts and every
        /// other conflict type stay visible.
        /// </summary>
        static bool IsHidden(DirectoryConflict conflict)
        {
            if (conflict is ClientWritableXlinkConflict)
                return ((ClientWritableXlinkConflict)conflict).IsResolved();

            return false;
        }

        /// <summary>
        /// Turns each kind of merge warning into a DiscardedConflicts entry that carries a message
        /// built from that warning. The kinds are added in a fixed order: discarded changes, moves,
        /// deletes, adds, delete-delete warnings, protection changes, then path conflicts.
        /// </summary>
        static void FillMergeChangeInfosForDiscardedConflicts(
            MergeViewCheckedStateManager checkedStateManager,
            MergeTreeResult conflicts,
            MountPointWithPath mount,
            List<MergeChangeInfo> discardedConflicts,
            bool isIncomingMerge,
            bool isCherrypickMerge)
        {
            foreach (DiffChanged change in conflicts.DiscardedChangedsWarnings)
            {
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    change,
                    MergeWarningMessages.GetDiscardedChangedWarningMessage(change),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (DiffMoved change in conflicts.DiscardedMovesWarnings)
            {
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    change,
                    MergeWarningMessages.GetDiscardedMovedWarningMessage(change),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (DiffChanged change in conflicts.DiscardedDeletesWarnings)
            {
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    change,
                    MergeWarningMessages.GetDiscardedDeleteWarningMessage(change),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (DiffChanged change in conflicts.DiscardedAddsWarnings)
            {
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    change,
                    MergeWarningMessages.GetDiscardedAddWarningMessage(change),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (DeleteDeleteWarning warning in conflicts.DeleteDeleteWarnings)
            {
                // A delete-delete warning is shown through its source-side delete.
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    warning.SrcDelete,
                    MergeWarningMessages.GetDeleteDeleteWarningMessage(warning),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (DiffChanged diffChanged in conflicts.DiscardedFSProtectionsWarnings)
            {
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    diffChanged,
                    MergeWarningMessages.GetDiscardedFSProtectionWarningMessage(diffChanged),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }

            foreach (PathInConflictWarning warning in conflicts.PathInConflicWarnings)
            {
                // A path-in-conflict warning is shown through the difference it wraps.
                discardedConflicts.Add(new MergeChangeInfo(
                    mount,
                    warning.Diff,
                    MergeWarningMessages.GetPathInConflictWarningMessage(warning),
                    MergeChangesCategory.Type.DiscardedConflicts,
                    isIncomingMerge,
                    isCherrypickMerge,
                    checkedStateManager));
            }
        }

        /// <summary>
        /// A change without a revision, or whose changeset the resolver does not return, keeps its
        /// comment unset.
        /// </summary>
        static void FillComments(
            List<MergeChangesCategory> categories,
            IResolveChangeset resolveChangeset)
        {
            foreach (MergeChangesCategory category in categories)
            {
                foreach (MergeChangeInfo mergeChangeInfo in category.GetChanges())
                {
                    RepositorySpec repSpec = mergeChangeInfo.GetMount().RepSpec;
                    RevisionInfo revision = mergeChangeInfo.GetRevision();

                    if (revision == null)
                        continue;

                    ChangesetInfo changesetInfo = resolveChangeset.GetChangesetInfo(
                        repSpec, revision.Changeset);

                    if (changesetInfo == null)
                        continue;

                    mergeChangeInfo.SetComment(changesetInfo.Comment);
                }
            }
        }

        /// <summary>
        /// Groups changeset ids by the repository spec of each change's mount, using RepositorySpec
        /// equality as the key. Ids are not de-duplicated: two changes from the same changeset add
        /// its id twice.
        /// </summary>
        static Dictionary<RepositorySpec, List<long>>
            GetChangesetIdsByRepository(List<MergeChangesCategory> categories)
        {
            Dictionary<RepositorySpec, List<long>> result =
                new Dictionary<RepositorySpec, List<long>>();

            foreach (MergeChangesCategory category in categories)
            {
                foreach (MergeChangeInfo mergeChangeInfo in category.GetChanges())
                {
                    RepositorySpec repSpec = mergeChangeInfo.GetMount().RepSpec;
                    RevisionInfo revision = mergeChangeInfo.GetRevision();
                    if (revision == null)
                        continue;

                    List<long> changesetIds;
                    if (!result.TryGetValue(repSpec, out changesetIds))
                    {
                        changesetIds = new List<long>();
                        result[repSpec] = changesetIds;
                    }

                    changesetIds.Add(revision.Changeset);
                }
            }
            return result;
        }

        /// <summary>
        /// Created once and reused across sorts; SetupSorting changes the shared instance, so each
        /// Sort call replaces the key and direction of the previous one.
        /// </summary>
        MergeChangeInfoComparer GetStandardComparer(string key, bool bAscending)
        {
            if (mStandardComparer == null)
                mStandardComparer = MergeChangeInfoComparer.Build();

            mStandardComparer.SetupSorting(key, bAscending);

            return mStandardComparer;
        }

        MergeChangeInfoComparer GetFastComparer(string key, bool bAscending)
        {
            if (mFastComparer == null)
                mFastComparer = MergeChangeInfoComparer.BuildWithFastTextComparer();

            mFastComparer.SetupSorting(key, bAscending);

            return mFastComparer;
        }

        /// <summary>
        /// Private, so instances come only from the static builders.
        /// </summary>
        MergeChangesTree()
        {
        }

        /// <summary>
        /// Every category in build order; filtering never removes entries from this list, it only
        /// changes the children of each category.
        /// </summary>
        readonly List<MergeChangesCategory> mCategories =
            new List<MergeChangesCategory>();

        bool mIsCheckable = false;

        /// <summary>
        /// Null whenever no filter, or an empty filter, is applied; GetNodes falls back to
        /// mCategories then.
        /// </summary>
        List<MergeChangesCategory> mFilteredCategories = null;

        MergeChangeInfoComparer mStandardComparer;
        MergeChangeInfoComparer mFastComparer;

        /// <summary>
        /// Used only for the sort timing message.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("MergeChangesTree");
    }
}
