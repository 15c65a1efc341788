/*
 * Gathers the outcome of a tree merge and provides the path helpers that work on it.
 * MergeTreeResult holds the adds, moves, deletes and protection changes to apply, the warnings,
 * and many conflict arrays. Difference, DiffChanged, DiffXlinkChanged and DiffMoved describe one
 * item's change, including its revision, path, parent and file-system protection.
 * MergePathOperations works on "/"-separated repository paths and replays lists of DiffMoved onto
 * a path. MergeTypeTranslator maps merge options to a MergeType, and MergeVirtualPath adds or
 * strips an item-id suffix on the last path segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.Utils;

namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// Each property returns the live field instance, not a copy, so callers fill and read these
    /// collections directly. All fields start as empty collections, so a property only returns null
    /// after SetFileConflicts(null).
    /// </summary>
    [Serializable]
    public class MergeTreeResult : ICloneable
    {
        //
        // Warnings, data to be returned if the merge is successful
        //
        public List<DiffMoved> DestinationMoves { get { return mDestinationMoves; } }
        public List<DiffMoved> SourceMoves { get { return mSourceMoves; } }
        public List<DiffChanged> AddsToApply { get { return mAddsToApply; } }
        public List<DiffMoved> MovesToApply { get { return mMovesToApply; } }
        public List<DiffChanged> DeletesToApply { get { return mDeletesToApply; } }
        public List<DiffChanged> FSProtectionsToApply { get { return mFSProtectionsToApply; } }

        public List<DiffChanged> AddDependencies { get { return mAddDependencies; } }
        public List<DiffMoved> MoveDependencies { get { return mMoveDependencies; } }

        public List<DiffMoved> DiscardedMovesWarnings { get { return mDiscardedMovesWarnings; } }
        public List<DiffChanged> DiscardedDeletesWarnings { get { return mDiscardedDeletesWarnings; } }
        public List<DiffChanged> DiscardedAddsWarnings { get { return mDiscardedAddsWarnings; } }
        public List<DiffChanged> DiscardedChangedsWarnings { get { return mDiscardedChangedsWarnings; } }
        public List<DiffChanged> DiscardedFSProtectionsWarnings { get { return mDiscardedFSProtectionsWarnings; } }
        /// <summary>
        /// These two warning lists are untyped ArrayLists, so nothing limits what element type
        /// callers store in them.
        /// </summary>
        public ArrayList DeleteDeleteWarnings { get { return mDeleteDeleteWarnings; } }
        public ArrayList PathInConflicWarnings { get { return mPathInConflicWarnings; } }

        //
        // Conflicts
        //

        //Files
        public MergeConflictArray FilesModifiedOnSource {
            get { return mFilesModifiedOnSource; } }
        public MergeConflictArray FileConflicts { get { return mFileConflicts; } }
        public MergeConflictArray ReadonlyXlinkConflicts { get { return mReadonlyXlinkConflicts; } }
        public MergeConflictArray WritableXlinkConflicts { get { return mWritableXlinkConflicts; } }

        //Move-Move
        public MergeConflictArray DivergentMoveConflicts { get { return mDivergentMoveConflicts; } }
        public MergeConflictArray CyleMoveConflicts { get { return mCyleMoveConflicts; } }
        public MergeConflictArray LoadedTwiceConflicts { get { return mLoadedTwiceConflicts; } }
        public MergeConflictArray EvilTwins { get { return mEvilTwins; } }
        public MergeConflictArray MovedEvilTwins { get { return mMovedEvilTwins; } }

        //Add-Move
        public MergeConflictArray AddMoveConflicts { get { return mAddMoveConflicts; } }
        public MergeConflictArray MoveAddConflicts { get { return mMoveAddConflicts; } }

        //Changed-Deleted
        public MergeConflictArray ChangeDeleteConflicts { get { return mChangeDeleteConflicts; } }
        public MergeConflictArray MoveDeleteConflicts { get { return mMoveDeleteConflicts; } }

        //Deleted-Changed
        public MergeConflictArray DeleteChangeConflicts { get { return mDeleteChangeConflicts; } }
        public MergeConflictArray DeleteMoveConflicts { get { return mDeleteMoveConflicts; } }

        //Move-Deleted
        public MergeConflictArray MoveSourceDeleteConflicts { get { return mMoveSourceDeleteConflicts; } }

        //Deleted-Move
        public MergeConflictArray DeleteMoveSourceConflicts { get { return mDeleteMoveSourceConflicts; } }

        /// <summary>
        /// Calls InitializeForAgregation on each of the 17 MergeConflictArray fields. The plain
        /// lists, warnings and dependency lists are left untouched.
        /// </summary>
        public void InitializeForAgregation()
        {
            mFileConflicts.InitializeForAgregation();
            mReadonlyXlinkConflicts.InitializeForAgregation();
            mWritableXlinkConflicts.InitializeForAgregation();
            mFilesModifiedOnSource.InitializeForAgregation();
            mDivergentMoveConflicts.InitializeForAgregation();
            mCyleMoveConflicts.InitializeForAgregation();
            mLoadedTwiceConflicts.InitializeForAgregation();
            mEvilTwins.InitializeForAgregation();
            mAddMoveConflicts.InitializeForAgregation();
            mMoveAddConflicts.InitializeForAgregation();
            mChangeDeleteConflicts.InitializeForAgregation();
            mMoveDeleteConflicts.InitializeForAgregation();
            mDeleteChangeConflicts.InitializeForAgregation();
            mDeleteMoveConflicts.InitializeForAgregation();
            mMovedEvilTwins.InitializeForAgregation();
            mMoveSourceDeleteConflicts.InitializeForAgregation();
            mDeleteMoveSourceConflicts.InitializeForAgregation();
        }

        /// <summary>
        /// Returns the first unresolved conflict in the order built by GetAllDirectoryConflicts, so
        /// non-xlink conflicts come before xlink ones. Returns null when there are no conflicts or
        /// all are resolved.
        /// </summary>
        public DirectoryConflict GetPendingDirectoryConflict()
        {
            return FindFirstPendingDirectoryConflict(GetAllDirectoryConflicts());
        }

        public List<MergeConflict> GetSolvedDirectoryConflicts()
        {
            return FindConflictsByStatus(true, GetAllDirectoryConflicts());
        }

        public List<MergeConflict> GetUnsolvedDirectoryConflicts()
        {
            return FindConflictsByStatus(false, GetAllDirectoryConflicts());
        }

        /// <summary>
        /// A new ArrayList is built on each call, so adding to or removing from the result never
        /// changes the stored conflict arrays.
        /// </summary>
        public ArrayList GetAllDirectoryConflicts()
        {
            ArrayList result = GetAllDirectoryConflictsWithoutXlinkConflicts();
            result.AddRange(ReadonlyXlinkConflicts);
            result.AddRange(WritableXlinkConflicts);
            return result;
        }

        /// <summary>
        /// Sets the order in which pending conflicts are found. Divergent moves come first and
        /// change/delete conflicts last, and FileConflicts and FilesModifiedOnSource are left out.
        /// </summary>
        public ArrayList GetAllDirectoryConflictsWithoutXlinkConflicts()
        {
            ArrayList result = new ArrayList();
            result.AddRange(DivergentMoveConflicts);
            result.AddRange(CyleMoveConflicts);
            result.AddRange(EvilTwins);
            result.AddRange(MoveDeleteConflicts);
            result.AddRange(DeleteMoveConflicts);
            result.AddRange(MovedEvilTwins);
            result.AddRange(AddMoveConflicts);
            result.AddRange(MoveAddConflicts);
            result.AddRange(LoadedTwiceConflicts);
            result.AddRange(MoveSourceDeleteConflicts);
            result.AddRange(DeleteMoveSourceConflicts);
            result.AddRange(ChangeDeleteConflicts);
            result.AddRange(DeleteChangeConflicts);
            return result;
        }

        /// <summary>
        /// Discarded-operation warnings, delete-delete and path warnings, dependencies and
        /// source/destination moves are not checked, so a result holding only warnings still counts
        /// as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return mAddsToApply.Count == 0 &&
                mDeletesToApply.Count == 0 &&
                mMovesToApply.Count == 0 &&
                mFileConflicts.Count == 0 &&
                mFilesModifiedOnSource.Count == 0 &&
                mFSProtectionsToApply.Count == 0 &&
                GetAllDirectoryConflicts().Count == 0;
        }

        /// <summary>
        /// Replaces the reference itself, so any caller still holding the old FileConflicts
        /// instance no longer sees the result's conflicts.
        /// </summary>
        public void SetFileConflicts(MergeConflictArray conflicts)
        {
            mFileConflicts = conflicts;
        }

        /// <summary>
        /// The foreach casts each element to DirectoryConflict, so a list holding any other type
        /// throws InvalidCastException when that element is reached.
        /// </summary>
        DirectoryConflict FindFirstPendingDirectoryConflict(IList directoryConflicts)
        {
            foreach (DirectoryConflict conflict in directoryConflicts)
            {
                if (!conflict.IsResolved())
                    return conflict;
            }
            return null;
        }

        /// <summary>
        /// Keeps the conflicts whose IsResolved() equals bResolved and keeps their order. With
        /// bResolved false it gathers the pending ones.
        /// </summary>
        List<MergeConflict> FindConflictsByStatus(
            bool bResolved, IList conflicts)
        {
            List<MergeConflict> result = new List<MergeConflict>();
            foreach (DirectoryConflict conflict in conflicts)
            {
                if (conflict.IsResolved() != bResolved)
                    continue;

                result.Add(conflict);
            }
            return result;
        }

        /// <summary>
        /// True when Count() is above zero. FilesModifiedOnSource entries alone do not make this
        /// true.
        /// </summary>
        public bool HasConflicts()
        {
            return Count() > 0;
        }

        /// <summary>
        /// Equals GetAllDirectoryConflicts().Count plus the file conflicts. For example, 2
        /// divergent moves, 1 readonly xlink conflict and 3 file conflicts give 6.
        /// FilesModifiedOnSource is not included.
        /// </summary>
        public int Count()
        {
            return GetAllDirectoryConflictsWithoutXlinkConflicts().Count + mFileConflicts.Count + mReadonlyXlinkConflicts.Count + mWritableXlinkConflicts.Count;
        }

        /// <summary>
        /// Each collection is copied into a new container: conflict arrays through their own Clone,
        /// typed lists through the List copy constructor, and ArrayLists through ArrayList.Clone.
        /// The lists and ArrayLists are shallow copies, so the clone shares the same Difference
        /// objects and changing one item is seen by both results.
        /// </summary>
        public object Clone()
        {
            return new MergeTreeResult()
            {
                mFileConflicts = mFileConflicts.Clone(),
                mFilesModifiedOnSource = mFilesModifiedOnSource.Clone(),
                mDiscardedMovesWarnings = new List<DiffMoved>(mDiscardedMovesWarnings),
                mDiscardedDeletesWarnings = new List<DiffChanged>(mDiscardedDeletesWarnings),
                mDiscardedAddsWarnings = new List<DiffChanged>(mDiscardedAddsWarnings),
                mDiscardedChangedsWarnings = new List<DiffChanged>(mDiscardedChangedsWarnings),
                mDivergentMoveConflicts = mDivergentMoveConflicts.Clone(),
                mCyleMoveConflicts = mCyleMoveConflicts.Clone(),
                mLoadedTwiceConflicts = mLoadedTwiceConflicts.Clone(),
                mEvilTwins = mEvilTwins.Clone(),
                mAddsToApply = new List<DiffChanged>(mAddsToApply),
                mMovesToApply = new List<DiffMoved>(mMovesToApply),
                mDeletesToApply = new List<DiffChanged>(mDeletesToApply),
                mAddMoveConflicts = mAddMoveConflicts.Clone(),
                mMoveAddConflicts = mMoveAddConflicts.Clone(),
                mChangeDeleteConflicts = mChangeDeleteConflicts.Clone(),
                mDeleteDeleteWarnings = (ArrayList)mDeleteDeleteWarnings.Clone(),
                mMoveDeleteConflicts = mMoveDeleteConflicts.Clone(),
                mDeleteChangeConflicts = mDeleteChangeConflicts.Clone(),
                mDeleteMoveConflicts = mDeleteMoveConflicts.Clone(),
                mMoveSourceDeleteConflicts = mMoveSourceDeleteConflicts.Clone(),
                mDeleteMoveSourceConflicts = mDeleteMoveSourceConflicts.Clone(),
                mMovedEvilTwins = mMovedEvilTwins.Clone(),
                mDestinationMoves = new List<DiffMoved>(mDestinationMoves),
                mSourceMoves = new List<DiffMoved>(mSourceMoves),
                mReadonlyXlinkConflicts = mReadonlyXlinkConflicts.Clone(),
                mWritableXlinkConflicts = mWritableXlinkConflicts.Clone(),
                mFSProtectionsToApply = new List<DiffChanged>(mFSProtectionsToApply),
                mDiscardedFSProtectionsWarnings = new List<DiffChanged>(mDiscardedFSProtectionsWarnings),
                mPathInConflicWarnings = (ArrayList)mPathInConflicWarnings.Clone(),
                mAddDependencies = new List<DiffChanged>(mAddDependencies),
                mMoveDependencies = new List<DiffMoved>(mMoveDependencies)
            };
        }

        MergeConflictArray mFileConflicts = new MergeConflictArray();
        MergeConflictArray mReadonlyXlinkConflicts = new MergeConflictArray();
        MergeConflictArray mWritableXlinkConflicts = new MergeConflictArray();
        MergeConflictArray mFilesModifiedOnSource = new MergeConflictArray();
        List<DiffMoved> mDiscardedMovesWarnings = new List<DiffMoved>();
        List<DiffChanged> mDiscardedDeletesWarnings = new List<DiffChanged>();
        List<DiffChanged> mDiscardedAddsWarnings = new List<DiffChanged>();
        List<DiffChanged> mDiscardedChangedsWarnings = new List<DiffChanged>();
        MergeConflictArray mDivergentMoveConflicts = new MergeConflictArray();
        MergeConflictArray mCyleMoveConflicts = new MergeConflictArray();
        MergeConflictArray mLoadedTwiceConflicts = new MergeConflictArray();
        MergeConflictArray mEvilTwins = new MergeConflictArray();
        List<DiffChanged> mAddsToApply = new List<DiffChanged>();
        List<DiffMoved> mMovesToApply = new List<DiffMoved>();
        List<DiffChanged> mDeletesToApply = new List<DiffChanged>();
        MergeConflictArray mAddMoveConflicts = new MergeConflictArray();
        MergeConflictArray mMoveAddConflicts = new MergeConflictArray();
        MergeConflictArray mChangeDeleteConflicts = new MergeConflictArray();
        ArrayList mDeleteDeleteWarnings = new ArrayList();
        MergeConflictArray mMoveDeleteConflicts = new MergeConflictArray();
        MergeConflictArray mDeleteChangeConflicts = new MergeConflictArray();
        MergeConflictArray mDeleteMoveConflicts = new MergeConflictArray();
        MergeConflictArray mMovedEvilTwins = new MergeConflictArray();
        MergeConflictArray mMoveSourceDeleteConflicts = new MergeConflictArray();
        MergeConflictArray mDeleteMoveSourceConflicts = new MergeConflictArray();
        List<DiffChanged> mFSProtectionsToApply = new List<DiffChanged>();
        List<DiffChanged> mDiscardedFSProtectionsWarnings = new List<DiffChanged>();
        ArrayList mPathInConflicWarnings = new ArrayList();
        List<DiffChanged> mAddDependencies = new List<DiffChanged>();
        List<DiffMoved> mMoveDependencies = new List<DiffMoved>();
        List<DiffMoved> mDestinationMoves = new List<DiffMoved>();
        List<DiffMoved> mSourceMoves = new List<DiffMoved>();
    }

    /// <summary>
    /// Base for one item's change between trees. It records the current and base revision, the
    /// path, the parent item id and the file-system protection, so content changes and
    /// protection-only changes can be reported apart.
    /// </summary>
    [Serializable]
    public abstract class Difference
    {
        public enum DiffNodeStatus : byte { Added, Deleted, Moved, Changed, None, DerivedNotExists };

        /**
    * Path in cm repository of the element being merged.
    */
        public abstract void AppendPath(string path);

        /// <summary>
        /// This -1 default is always replaced by the constructor argument.
        /// </summary>
        protected int mItemFSProtection = -1;

        /**
         * Internal constant used as a value for "mBaseItemFSProtection" when the
         * base revision of the object is undefined.
         */
        public const int CLEANED_BASE_ITEM_FS = -2;
        /// <summary>
        /// While this holds the CLEANED_BASE_ITEM_FS sentinel, IsItemFSProtectionChanged reports no
        /// change whatever mItemFSProtection is.
        /// </summary>
        protected int mBaseItemFSProtection = CLEANED_BASE_ITEM_FS;

        protected string mPath;
        protected RevisionInfo mBaseRev;
        protected RevisionInfo mRevInfo;
        protected DiffNodeStatus mStatus;
        protected long mParentItemId;

        protected Difference(
            RevisionInfo revInfo, int itemFSProtection, string path, long parentItemId,
            DiffNodeStatus status, RevisionInfo baseRevInfo, int baseItemFSProtection)
        {
            mRevInfo = revInfo;
            mItemFSProtection = itemFSProtection;
            mPath = path;
            mStatus = status;
            mBaseRev = baseRevInfo;
            mParentItemId = parentItemId;
            mBaseItemFSProtection = baseItemFSProtection;
        }

        public RevisionInfo Base { get { return mBaseRev; } }
        public string Path { get { return mPath; } }
        public long ParentItemId { get { return mParentItemId; } }
        public DiffNodeStatus Status { get { return mStatus; } }
        public RevisionInfo RevInfo { get { return mRevInfo; } }

        /// <summary>
        /// Returns a boxed value typed as object, so callers compare ids with Equals. It is -1 when
        /// there is no revision, otherwise the revision's ItemId. DiffXlinkChanged overrides it to
        /// use the xlink instead.
        /// </summary>
        public virtual object ItemId
        {
            get
            {
                if (mRevInfo == null)
                    return -1;
                else
                    return mRevInfo.ItemId;
            }
        }

        /// <summary>
        /// Dereferences mRevInfo without a null check. DiffXlinkChanged passes a null revision but
        /// overrides this property to return true.
        /// </summary>
        public virtual bool IsDirectory
        {
            get { return mRevInfo.Type == EnumRevisionType.enDirectory; }
        }

        /// <summary>
        /// For example, base 5 and current 7 give true, while base -2 (the sentinel) gives false
        /// for any current value.
        /// </summary>
        public bool IsItemFSProtectionChanged
        {
            get
            {
                if (mBaseItemFSProtection == CLEANED_BASE_ITEM_FS)
                    return false;

                return mItemFSProtection != mBaseItemFSProtection;
            }
        }

        /// <summary>
        /// A content change is marked only by a stored base revision. The short DiffChanged
        /// constructor and every DiffMoved pass null here, so they report no content change.
        /// </summary>
        public virtual bool IsContentChanged
        {
            get
            {
                return mBaseRev != null;
            }
        }

        /// <summary>
        /// True when only the protection differs. For example, after CleanContentChange a diff
        /// whose protection went from 5 to 7 becomes protection-only.
        /// </summary>
        public bool OnlyChangedItemFsProtection
        {
            get { return IsItemFSProtectionChanged && !IsContentChanged; }
        }

        public int ItemFSProtection { get { return mItemFSProtection; } }
        public int BaseItemFSProtection { get { return mBaseItemFSProtection; } }

        public void SetRevisionInfo(RevisionInfo revInfo) { mRevInfo = revInfo; }
        public void SetPath(string path) { mPath = path; }
        public void SetItemFSProtection(int itemFSProtection) { mItemFSProtection = itemFSProtection; }

        /// <summary>
        /// Resetting to the sentinel turns off the protection-change report without touching the
        /// current protection value.
        /// </summary>
        public void CleanItemFsProtectionChange()
        {
            mBaseItemFSProtection = CLEANED_BASE_ITEM_FS;
        }

        /// <summary>
        /// Dropping the base revision makes IsContentChanged false. The xlink subclass overrides
        /// this to clear its base xlink instead.
        /// </summary>
        public virtual void CleanContentChange()
        {
            mBaseRev = null;
        }

        public void UpdatePath(string newPath)
        {
            mPath = newPath;
        }
    }

    /// <summary>
    /// A concrete change for an added, deleted or changed item. Its Status is whatever the caller
    /// passes in.
    /// </summary>
    [Serializable]
    public class DiffChanged : Difference
    {
        /// <summary>
        /// Passes no base revision and the sentinel base protection, so the new diff reports
        /// neither a content change nor a protection change.
        /// </summary>
        public DiffChanged(RevisionInfo revInfo, int itemFSProtection, string path, long parentItemId, DiffNodeStatus status)
            :this(revInfo, itemFSProtection, path, parentItemId, status, null, CLEANED_BASE_ITEM_FS)
        {
        }

        public DiffChanged(
            RevisionInfo revInfo, int itemFSProtection, string path, long parentItemId,
            DiffNodeStatus status, RevisionInfo baseRevInfo, int baseItemFSProtection)
            : base(revInfo, itemFSProtection, path, parentItemId, status, baseRevInfo, baseItemFSProtection)
        { 
        }

        /// <summary>
        /// Prefixes without adding a separator, so the caller must supply one. For example, "/sub"
        /// with "/a.txt" gives "/sub/a.txt".
        /// </summary>
        public override void AppendPath(string path)
        {
            mPath = path + mPath;
        }
    }

    /// <summary>
    /// The base class gets null revisions, so content change and item id are taken from the current
    /// and base xlink instead.
    /// </summary>
    [Serializable]
    public class DiffXlinkChanged : DiffChanged
    {
        Xlink mBaseXlink;
        Xlink mXlink;

        public DiffXlinkChanged(
            Xlink xlink, int itemFSProtection, string path, long parentItemId, DiffNodeStatus status)
            :this(xlink, itemFSProtection, path, parentItemId, status, null, CLEANED_BASE_ITEM_FS)
        {
        }

        public DiffXlinkChanged(
            Xlink xlink, int itemFSProtection, string path, long parentItemId,
            DiffNodeStatus status, Xlink baseXlink, int baseItemFSProtection)
            :base(null, itemFSProtection, path, parentItemId, status, null, baseItemFSProtection)
        {
            mXlink = xlink;
            mBaseXlink = baseXlink;
        }

        public Xlink Xlink
        {
            get { return mXlink; } set { mXlink = value; }
        }

        public Xlink BaseXlink
        {
            get { return mBaseXlink; } set { mBaseXlink = value; }
        }

        /// <summary>
        /// Content change is marked by a stored base xlink, in the same way the base class uses a
        /// base revision.
        /// </summary>
        public override bool IsContentChanged
        {
            get { return mBaseXlink != null; }
        }

        public override bool IsDirectory
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the xlink's GUID, or -1 when no xlink is set. The value is compared with Equals
        /// like any other ItemId.
        /// </summary>
        public override object ItemId
        {
            get
            {
                if (mXlink == null) return -1;
                return mXlink.GUID;
            }
        }

        public override void CleanContentChange()
        {
            mBaseXlink = null;
        }
    }

    /// <summary>
    /// The inherited path, parent id and revision hold the destination, and the source ones are
    /// kept in this class. Status is always Moved, and with no base revision IsContentChanged and
    /// IsItemFSProtectionChanged are false.
    /// </summary>
    [Serializable]
    public class DiffMoved : Difference
    {
        string mSrcPath;
        RevisionInfo mSrcRevInfo;
        long mSrcParentItemId;

        #region public methods

        /// <summary>
        /// Uses the same revision for the source and destination ends.
        /// </summary>
        public DiffMoved(
            RevisionInfo revInfo, int itemFSProtection, string srcPath, long srcParentItemId, string dstPath, long dstParentItemId)
            :this(revInfo, revInfo, itemFSProtection, srcPath, srcParentItemId, dstPath, dstParentItemId)
        {
        }

        public DiffMoved(
            RevisionInfo srcRevInfo, RevisionInfo dstRevInfo, int itemFSProtection, string srcPath, long srcParentItemId, string dstPath, long dstParentItemId)
            :base(dstRevInfo, itemFSProtection, dstPath, dstParentItemId, DiffNodeStatus.Moved, null, CLEANED_BASE_ITEM_FS)
        {
            mSrcPath = srcPath;
            mSrcParentItemId = srcParentItemId;
            mSrcRevInfo = srcRevInfo;
        }

        public RevisionInfo SrcRevInfo { get { return mSrcRevInfo; } }
        public RevisionInfo DstRevInfo { get { return mRevInfo; } }
        public string SrcPath { get { return mSrcPath; } }
        public long SrcParentItemId { get { return mSrcParentItemId; } }
        public string DstPath { get { return mPath; } }
        public long DstParentItemId { get { return mParentItemId; } }

        public void SetSourcePath(string path) { mSrcPath = path; }

        /// <summary>
        /// Prefixes both the source and destination paths so the move stays consistent under a new
        /// root.
        /// </summary>
        public override void AppendPath(string path)
        {
            mSrcPath = path + mSrcPath;
            mPath = path + mPath;
        }

#endregion public methods
    }

    /// <summary>
    /// Every operation works on the path text alone. Nothing checks that the items exist.
    /// </summary>
    public class MergePathOperations
    {
        #region public methods

        public static string GetName(string cmPath)
        {
            return GetName(cmPath, "/");
        }

        /// <summary>
        /// Only separator[0] is searched. For example, "/a/b.txt" gives "b.txt" and "/" gives "". A
        /// path with no separator gives LastIndexOf -1, so the whole path is returned.
        /// </summary>
        public static string GetName(string path, string separator)
        {
            if (path == null || path == string.Empty)
                return string.Empty;

            if (path == separator)
                return string.Empty;

            int lastPosName = path.LastIndexOf(separator[0]);

            string name = path.Substring(lastPosName + 1);
            return name;
        }

        public static string GetParent(string cmPath)
        {
            return GetParent(cmPath, "/");
        }

        /// <summary>
        /// "/a/b" gives "/a", and "/a" has its separator at index 0 so it gives "/". "/" returns
        /// itself. A path with no separator gives LastIndexOf -1, which makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetParent(string path, string separator)
        {
            if (path == null || path == string.Empty)
                return string.Empty;

            if (path == separator)
                return path;

            int lastPosName = path.LastIndexOf(separator[0]);
            if (lastPosName == 0)
                return separator;

            return path.Substring(0, lastPosName);
        }

        public static string CombineCmPath(string path1, string path2)
        {
            return CombinePath(path1, path2, "/");
        }

        /// <summary>
        /// Special-cases the root to avoid a doubled separator: "/" and "a" give "/a", while "/x"
        /// and "a" give "/x/a". path2 is not checked for a leading separator.
        /// </summary>
        public static string CombinePath(string path1, string path2, string separator)
        {
            if (path1 == separator)
            {
                return path1 + path2;
            }

            return path1 + separator + path2;
        }

        /// <summary>
        /// The equality check is needed because IsInsidePath("/a", "/a") is false: "/a" does not
        /// start with "/a/".
        /// </summary>
        public static bool IsInsidePathOrSamePath(string path, string folder)
        {
            if (path == folder)
                return true;

            return IsInsidePath(path, folder);
        }

        /// <summary>
        /// Adding the trailing slash keeps sibling prefixes apart, so "/ab" is not inside "/a". The
        /// comparison is ordinal and case-sensitive, and "/" contains every absolute path.
        /// </summary>
        public static bool IsInsidePath(string path, string folder)
        {
            folder = GetPathWithSlash(folder);
            return path.StartsWith(folder, StringComparison.Ordinal);
        }

        #endregion public methods

        #region internal methods

        /// <summary>
        /// Replays the moves forward, from source to destination, onto a path taken before the
        /// moves. No filter is used.
        /// </summary>
        public static string ApplyMoveOperationsOnPath(
            string path, List<DiffMoved> movedList)
        {
            return ProcessMoveOperationsOnPath(
                path, movedList, null, true);
        }

        /// <summary>
        /// "/a/b" with "c" gives "/a/c". The root is returned as is because it has no name to
        /// replace.
        /// </summary>
        public static string RenameItem(string cmPath, string newName)
        {
            if (cmPath == "/")
                return cmPath;

            string parentPath = GetParent(cmPath);
            return CombineCmPath(parentPath, newName);
        }

        internal static string GetPathWithSlash(string path)
        {
            if (path.EndsWith("/",
                StringComparison.Ordinal))
                return path;

            return path + "/";
        }

        internal static DiffMoved CreateMoveOperation(
            string srcPath, long srcParentItemId, string dstPath, long dstParentItemId,
            RevisionInfo revInfo, int itemFSProtection)
        {
            return new DiffMoved(
                revInfo, itemFSProtection, srcPath, srcParentItemId, dstPath, dstParentItemId);
        }

        /// <summary>
        /// Turns a diff into a rename within the same parent, so both parent ids are the diff's
        /// own. For a DiffMoved, Path is the destination, so the rename starts from there.
        /// </summary>
        internal static DiffMoved RenameDestination(Difference diffOp, string newName)
        {
            string sourcePath = diffOp.Path;
            string destinationPath = RenameItem(sourcePath, newName);

            return CreateMoveOperation(
                sourcePath, diffOp.ParentItemId, destinationPath, diffOp.ParentItemId,
                diffOp.RevInfo, diffOp.ItemFSProtection);
        }

        #endregion internal methods

        /// <summary>
        /// Works on a copy, so movedList is never changed. Each pass checks the remaining moves in
        /// order. Before a move is matched, its source and destination go through the reverse of
        /// each move already applied in that pass. A matching move rewrites the path and is removed
        /// when the pass ends. Each pass removes at least one move or ends the loop, so the loop
        /// always stops. Example: path "/a/f.txt" with moves [/a→/b, /b→/c]. Pass 1 gives
        /// "/b/f.txt", and the second move's source becomes "/a", so it is skipped. Pass 2 gives
        /// "/c/f.txt".
        /// </summary>
        static string ProcessMoveOperationsOnPath(
            string path, List<DiffMoved> movedList, string filter, bool bApply)
        {
            List<DiffMoved> moveOperationsLeft =
                new List<DiffMoved>(movedList);

            // Repeat until all items have been processed.
            List<DiffMoved> discarded;
            do
            {
                discarded = new List<DiffMoved>();
                List<DiffMoved> processed = new List<DiffMoved>();

                foreach (DiffMoved move in moveOperationsLeft)
                {
                    DiffMoved moveOp = move;

                    // Discard movedOp if it has already been processed.
                    if (DiscardRename(moveOp, discarded))
                        continue;

                    string srcPath = ApplyPreviousMoves(
                        moveOp.SrcPath, processed);
                    string dstPath = ApplyPreviousMoves(
                        moveOp.DstPath, processed);

                    // If path to be filtered change the current path, we are not interested.
                    if (filter != null && !IsInsidePathOrSamePath(filter, srcPath))
                    {
                        continue;
                    }

                    // bApply true matches the path against the source and rewrites it to the
                    // destination. False does the reverse, which ApplyPreviousMoves uses.
                    string pathToApplyOn = bApply ? srcPath : dstPath;

                    if (!IsInsidePathOrSamePath(path, pathToApplyOn))
                        continue;

                    if (bApply)
                    {
                        path = ProcessMovedOnPath(
                            path, srcPath, dstPath);
                    }
                    else
                    {
                        path = ProcessMovedOnPath(
                            path, dstPath, srcPath);
                    }

                    discarded.Add(moveOp);
                    processed.Add(moveOp);
                }

                foreach (DiffMoved discard in discarded)
                {
                    DiffMoved moveOp = discard;
                    moveOperationsLeft.Remove(moveOp);
                }
            } while (discarded.Count > 0);

            return path;
        }

        /// <summary>
        /// Runs each processed move backwards, one at a time, through a one-item list. With a
        /// single move the inner loop does at most one real pass.
        /// </summary>
        static string ApplyPreviousMoves(
            string path, List<DiffMoved> movedProcessed)
        {
            foreach (DiffMoved moveOp in movedProcessed)
            {
                List<DiffMoved> allList = new List<DiffMoved>(1);
                 
                allList.Add(moveOp);
                path = ProcessMoveOperationsOnPath(
                    path, allList, null, false);
            }

            return path;
        }

        /// <summary>
        /// The processed argument is the list of moves discarded in the current pass. A move is
        /// dropped only when an earlier entry there has an equal ItemId and both moves keep their
        /// parent, meaning both are renames. The dropped move is then added to that list, so it is
        /// removed at the end of the pass without being applied.
        /// </summary>
        static bool DiscardRename(DiffMoved move, List<DiffMoved> processed)
        {
            foreach (DiffMoved rename in processed)
            {
                if (!move.ItemId.Equals(rename.ItemId))
                    continue;

                // Same source parent and same destination parent. Item renamed.
                string srcParentCurrentRename = GetParent(move.SrcPath);
                string dstParentCurrentRename = GetParent(move.DstPath);

                if (srcParentCurrentRename != dstParentCurrentRename)
                    continue;

                string srcParentProcessedRename = GetParent(rename.SrcPath);
                string dstParentProcessedRename = GetParent(rename.DstPath);

                if (srcParentProcessedRename != dstParentProcessedRename)
                    continue;

                // If both src and dst in the same parent, we have a rename.
                // But we may have two renames in the same rename operation.
                // In this case we only want to apply the last done rename.
                processed.Add(move);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Relies on the caller having checked that path is inside or equal to oldPath, because it
        /// cuts exactly oldPath.Length characters. For example, "/a/b/c" with "/a" and "/x/y" gives
        /// "/x/y/b/c".
        /// </summary>
        static string ProcessMovedOnPath(string path, string oldPath, string newPath)
        {
            // When path is '/' the operation is ignored.
            if (path == "/")
                return path;

            path = path.Substring(oldPath.Length);
            return newPath + path;
        }
    }

    /// <summary>
    /// Subtractive is tested before cherrypick, so options with both flags map to a subtractive
    /// type. The interval flag picks the interval variant, and anything else is a plain Merge.
    /// </summary>
    public class MergeTypeTranslator
    {
        public static MergeType GetMergeType(MergeSource mergeSource)
        {
            MergeOptions options = mergeSource.mergeOptions;

            if (MergeOptionsChecker.IsSubstractive(options))
                return MergeOptionsChecker.IsInterval(mergeSource.mergeOptions) ?
                    MergeType.IntervalCherrypickSubtractive :
                    MergeType.CherrypickSubtractive;

            if (MergeOptionsChecker.IsCherrypick(options))
                return MergeOptionsChecker.IsInterval(mergeSource.mergeOptions) ?
                    MergeType.IntervalCherrypick :
                    MergeType.Cherrypicking;

            return MergeType.Merge;
        }
    }

    public class MergeVirtualPath
    {
        /// <summary>
        /// Fixed marker text that GetVirtualSuffix appends. Changing it stops IsVirtualPath and
        /// GetRealPath from recognising names built with the old value.
        /// </summary>
        public const string VIRTUAL_PATH_SUFFIX = "8A406708-28BF-4c7e-BB71-DF6179473868";

        /// <summary>
        /// Guid item ids always throw NotSupportedException. Otherwise, "/src/a.c" with id 42 gives
        /// "/src/a.c_42_" followed by the marker.
        /// </summary>
        public static string GetVirtualPath(string cmPath, object itemId)
        {
            if (itemId is Guid)
                throw new NotSupportedException(string.Format(
                    "Can't rename [{0}] xlink, the operation is not supported. " +
                    "Contact with Unity VCS at support@helpdesk.example to get more help about this " +
                    "scenario.", cmPath));
                
            string parentPath = MergePathOperations.GetParent(cmPath);
            string name = string.Format("{0}{1}",
                MergePathOperations.GetName(cmPath),
                GetVirtualSuffix(itemId));
            
            return MergePathOperations.CombineCmPath(parentPath, name);
        }

        /// <summary>
        /// Uses itemId.ToString(), so the same number boxed as two different numeric types still
        /// gives the same suffix text.
        /// </summary>
        static string GetVirtualSuffix(object itemId)
        {
            return string.Format("_{0}_{1}",
                itemId.ToString(), VIRTUAL_PATH_SUFFIX);
        }

        /// <summary>
        /// Checks only the last segment, and only for this item id's suffix. A name built with
        /// another id returns false.
        /// </summary>
        public static bool IsVirtualPath(string cmPath, object itemId)
        {
            if (cmPath == null || cmPath == string.Empty)
                return false;

            string name = MergePathOperations.GetName(cmPath);
            return name.EndsWith(GetVirtualSuffix(itemId));
        }

        /// <summary>
        /// IndexOf finds the first suffix anywhere in the path and cuts everything from there.
        /// "/src/a.c_42_" plus the marker gives "/src/a.c", but "/d_42_" plus the marker plus "/f"
        /// gives "/d", losing the child. Null, empty or unmatched paths are returned unchanged.
        /// </summary>
        public static string GetRealPath(
            string cmVirtualPath, object itemId)
        {
            if (cmVirtualPath == null || cmVirtualPath == string.Empty)
                return cmVirtualPath;

            string virtualSuffix = GetVirtualSuffix(itemId);
            int posVirtualSuffx = cmVirtualPath.IndexOf(virtualSuffix);
            if (posVirtualSuffx < 0)
            {
                return cmVirtualPath;
            }

            return cmVirtualPath.Substring(0, posVirtualSuffx);
        }
    }
}
