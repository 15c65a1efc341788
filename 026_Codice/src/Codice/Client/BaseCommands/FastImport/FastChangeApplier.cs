/*
 * Applies the changes of one imported commit to the in-memory server tree and to the tree
 * operations. It extends the base applier with copy changes and with merge-aware handling of
 * modified and added files. ApplyChanges stores the merge changesets, gathers the commit's changes
 * and passes them to the base class, which calls back into the overrides here. When merges are
 * given, a file whose content matches a revision in a merged changeset's tree is recorded as a
 * copy of that revision, and its data is not uploaded. Missing parent directories may also be
 * copied from those trees. A lazily built already-loaded checker stops the same item id from being
 * copied into the tree twice.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Import;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;

using L = Codice.LogWrapper;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class FastChangeApplier : ChangeApplier
    {
        internal FastChangeApplier(
        ImportTreeOperations treeOps,
        ServerTree serverTree,
            TreeLoader treeLoader,
            BlobCollection blobCollection,
            ImportFileReader reader)
            : base(treeOps, serverTree, treeLoader)
        {
            // The blob collection is where merge matching looks up a change's content; the reader
            // writes a blob to a temporary file when its hash must be computed.
            mBlobCollection = blobCollection;
            mReader = reader;
        }

        /// <summary>
        /// A null merges array means a plain commit. Any non-null array, even an empty one, sends
        /// modified and added files through the merge-candidate search, which with no entries falls
        /// straight back to the normal path. The commit mark, turned into a string, is what the
        /// base applier receives as the changeset identifier.
        /// </summary>
        internal void ApplyChanges(Commit c, long[] merges)
        {
            mMerges = merges;
            List<Commit.Change> changes = new List<Commit.Change>();

            // A commit with null Changes still goes through the base applier, with an empty list.
            if (c.Changes != null)
            {
                foreach (Commit.Change change in c.Changes) changes.Add(change);
            }

            ApplyChanges(changes, c.CsetMark.ToString());
        }

        /// <summary>
        /// Dispatches on the runtime type of the change; a change that is none of these four types
        /// is ignored here.
        /// </summary>
        protected override void ApplyChange(Commit.Change change)
        {
            if (change is Commit.ModifiedContent)
            {
                ApplyModified(change as Commit.ModifiedContent);
                return;
            }

            if (change is Commit.Deleted)
            {
                ApplyDeleted(change as Commit.Deleted);
                return;
            }

            if (change is Commit.Renamed)
            {
                ApplyRenamed(change as Commit.Renamed);
                return;
            }

            if (change is ImportCommit.Copied)
            {
                ApplyCopied(change as ImportCommit.Copied);
                return;
            }
        }

        /// <summary>
        /// Copies keep their target in DstPath, which the base lookup doesn't see, so missing
        /// parents for a copy are resolved against its destination.
        /// </summary>
        protected override string GetPathForMissingParents(Commit.Change change)
        {
            string path = base.GetPathForMissingParents(change);

            if(!string.IsNullOrEmpty(path))
                return path;

            if (change is ImportCommit.Copied)
                return ((ImportCommit.Copied)change).DstPath;

            return string.Empty;
        }

        protected override void ApplyModified(Commit.ModifiedContent m)
        { 
            // The normalised path is written back into the change, so the tree lookup and every
            // later step use the same form.
            m.Path = GetPath(m.Path);
            TreeNode loaded = mServerTree.Find(m.Path);

            if (ProcessModifiedBasedOnLoaded(m, loaded))
                return;

            // Without merges the file is simply checked out. With merges, only
            // ImportCommit.ModifiedContent changes get the candidate search; other modified
            // changes stop here.
            if (mMerges == null)
            {
                ProcessNormalCheckout(m);
                return;
            }

            if (m is ImportCommit.ModifiedContent)
                ProcessMergeCandidatedForModified((ImportCommit.ModifiedContent)m, loaded);
        }

        protected override void ApplyAdded(Commit.ModifiedContent m)
        {
            // Same split as ApplyModified: a plain add without merges, a candidate search with
            // them, and nothing for other change types.
            if (mMerges == null)
            {
                ProcessNormalAdd(m);
                return;
            }

            if (m is ImportCommit.ModifiedContent)
                ProcessMergeCandidatesForAdded((ImportCommit.ModifiedContent)m);
        }

        private void ApplyCopied(ImportCommit.Copied copied)
        { 
            copied.SrcPath = GetPath(copied.SrcPath);
            copied.DstPath = GetPath(copied.DstPath);

            // An item already at the destination is deleted first, so the copy arrives as a fresh
            // add in its place.
            if (mServerTree.Find(copied.DstPath) != null)
            {
                DoApplyDeleted(copied.DstPath);
            }

            ProcessAdded(copied);
            mChangesToApply++;
        }

        /// <summary>
        /// Tries the merge changesets in order and takes the first whose tree has the path, whose
        /// item id matches the loaded one (when that has revision info) and whose content matches.
        /// For example, with merges {12, 15}, if cs 12 lacks the path and cs 15 matches, cs 15's
        /// revision is copied. A missing blob ends the search. Both the failed search and the
        /// missing blob fall back to a normal checkout.
        /// </summary>
        private void ProcessMergeCandidatedForModified(
            ImportCommit.ModifiedContent m, TreeNode loaded)
        {
            foreach(long mergeCset in mMerges)
            {
                ServerTree st = GetServerTree(mergeCset);
                TreeNode mergeNode = st.Find(m.Path);

                if (mergeNode == null)
                    continue;

                Blob b = mBlobCollection.GetBlob(m.Blob);

                if (b == null)
                {
                    mLog.WarnFormat(
                        "Didn't find blob for {0}. cset mark: {1}",
                        m.Path, mCsetId);

                    break;
                }

                if (loaded.RevInfo != null
                    && loaded.RevInfo.ItemId != mergeNode.RevInfo.ItemId)
                    continue;

                // A match is either a blob already tied to that revision or a blob whose hash
                // equals the revision's hash. The hash is computed only when the first test fails.
                if (!b.HasRevInfo(mergeNode.RevInfo) &&
                    GetFileHash(m.Path, b) != mergeNode.RevInfo.Hash)
                    continue;

                // Upload is suppressed before the identical-revision check, so even the discarded
                // case sends no data.
                m.UploadData = false;

                // A matching revision id means the tree already holds that exact revision. The
                // change then becomes a no-op and isn't counted.
                if (loaded.RevInfo != null && loaded.RevInfo.Id == mergeNode.RevInfo.Id)
                {
                    mLog.InfoFormat(
                        "Copy merge of {0} is discarded because revisions " +
                        "match. Cset mark: {1}, merge from cs:{2}",
                        m.Path, mCsetId, mergeCset);
                    return;
                }

                SetRevisionAsCopied(
                    m.Path, mergeNode.RevInfo, m.Chmod);
                mTreeOps.FindInChanged(m.Path).ItemFSProtection = m.Chmod;
                mChangesToApply++;
                return;
            }

            ProcessNormalCheckout(m);
        }

        /// <summary>
        /// Remembers the last merge tree that contained the path. If that item id is already in the
        /// tree, the file is added as a new item. If the content matches, it is copied without
        /// upload. If no content matched but some merge tree had the path, it is still copied and
        /// then checked out, with UploadData unchanged. That includes a candidate found before a
        /// missing-blob break.
        /// </summary>
        private void ProcessMergeCandidatesForAdded(ImportCommit.ModifiedContent m)
        {
            RevisionInfo copyMergeCandidate = null;
            long merge = -1;

            foreach (long mergeCset in mMerges)
            {
                ServerTree st = GetServerTree(mergeCset);
                TreeNode mergeNode = st.Find(m.Path);

                if (mergeNode == null)
                    continue;

                Blob b = mBlobCollection.GetBlob(m.Blob);

                if (b == null)
                {
                    mLog.WarnFormat(
                        "Didn't find blob for {0}. cset mark: {1}",
                        m.Path, mCsetId);

                    break;
                }

                copyMergeCandidate = mergeNode.RevInfo;
                merge = mergeCset;

                // Copying an item id that is already present would put the same item into the tree
                // twice, so a plain add is used instead.
                if (IsItemAlreadyLoaded(copyMergeCandidate.ItemId))
                {
                    ProcessAdded(m);
                    mChangesToApply++;
                    mLog.WarnFormat(
                        "The item {0} is already loaded in the tree. " +
                        "It will be added as a new item. cset mark: {1}",
                        m.Path, mCsetId);

                    return;
                }

                if (!b.HasRevInfo(copyMergeCandidate) &&
                    GetFileHash(m.Path, b) != copyMergeCandidate.Hash)
                    continue;

                m.UploadData = false;
                ApplyCopyToAdded(m, copyMergeCandidate, merge);
                mChangesToApply++;
                return;
            }

            // No merged revision had the same content. Copying it and then checking it out keeps
            // the merged item's identity while the file's own content is still applied.
            if (copyMergeCandidate != null)
            {
                ApplyCopyToAdded(m, copyMergeCandidate, merge);
                mTreeOps.Checkout(m.Path);
                mChangesToApply++;
                return;
            }

            ProcessAdded(m);
            mChangesToApply++;
        }

        private void ApplyCopyToAdded(ImportCommit.ModifiedContent m,
            RevisionInfo copyMergeCandidate, long merge)
        {
            // Parents go in first, so the copied revision has a directory to land in.
            AddParentPath(m.Path, merge);
            SetRevisionAsCopied(m.Path, copyMergeCandidate, m.Chmod);
            mTreeOps.FindInChanged(m.Path).ItemFSProtection = m.Chmod;
        }

        /// <summary>
        /// Only parents that couldn't be copied from a merge tree reach this list. Each gets a
        /// local add revision with an invalid repository id, -1 and a fresh local item id. It is
        /// added to both the tree operations and the server tree, so later lookups within this
        /// commit find it.
        /// </summary>
        private void AddParentPath(string path, long merge)
        {
            List<string> parents = GetParentsToAdd(path, merge);
            ICheckItemAttributes attributesChecker = new AttrChecker(null);

            AddInfoBuilder addInfoBuilder = new AddInfoBuilder();
            addInfoBuilder.ItemAttributesChecker = attributesChecker;

            List<AddInfo> addInfos = addInfoBuilder.BuildAddInfos(
                parents, new AddOptions(), new List<ItemError>());

            foreach (AddInfo info in addInfos)
            {
                string name = info.Name;
                info.RevInfo = LocalRevisionInfoBuilder.BuildLocalAddRevisionInfo(
                    RepId.Invalid,
                    -1,
                    GetLocalItemIdSequencer().GeItemId(),
                    info.InitialRevisionType,
                    null);

                mTreeOps.Add(name, info);
                mServerTree.Add(name, info);
            }
        }

        /// <summary>
        /// A merge of -1 means no specific changeset is known, so every merge is tried in order and
        /// the first successful copy wins; otherwise only that changeset's tree is tried.
        /// </summary>
        private bool CopyMergeParent(string directory, long merge)
        {
            if (merge != -1)
                return CopyMergeDirectory(directory, merge);

            foreach (long mergeCset in mMerges)
            {
                if (CopyMergeDirectory(directory, mergeCset))
                    return true;
            }

            return false;
        }

        private bool CopyMergeDirectory(string directory, long merge)
        {
            // Loads the full tree for the changeset on every call.
            ServerTree mergeServerTree = new ServerTree(
                mTreeLoader.LoadTree(merge));
            TreeNode mergeParent = mergeServerTree.Find(directory);

            if (mergeParent == null)
                return false;

            // Only a directory whose item id isn't already in the current tree can be copied; any
            // other node lets the caller add a new directory instead.
            if (mergeParent.RevInfo.Type != EnumRevisionType.enDirectory)
                return false;

            if (IsItemAlreadyLoaded(mergeParent.RevInfo.ItemId))
                return false;

            SetRevisionAsCopied(directory, 
                mergeParent.RevInfo, mergeParent.ItemFSProtection);
            return true;
        }

        /// <summary>
        /// Walks the path's ancestors from the outermost in, so parents come before children; the
        /// leaf is skipped. For "/a/b/c.txt" the split gives "", "a", "b", "c.txt", and the loop
        /// visits a, then a/b under the root.
        /// </summary>
        private List<string> GetParentsToAdd(string path, long merge)
        {
            List<string> result = new List<string>();
            string directory = "/";

            string[] splittedPath = path.Split('/');

            for (int i = 1; i < splittedPath.Length - 1; i++)
            {
                directory = WorkspacePath.CombineCmPath(
                    directory, splittedPath[i]);

                ProcessParentToAdd(directory, result, merge);
            }

            return result;
        }

        private void ProcessParentToAdd(
            string directory, List<string> paths, long merge)
        {
            if (!NeedsParentToBeAdded(directory, paths))
                return;

            // Without merges there is nothing to copy from, so every needed parent is added new.
            if (mMerges == null)
            {
                paths.Add(directory);
                return;
            }

            if (CopyMergeParent(directory, merge))
                return;

            paths.Add(directory);
        }

        /// <summary>
        /// Tries the cheapest source first: a constant for empty blobs, then a hash already cached
        /// on the blob. Only after those does it write the blob to a temporary file and hash it,
        /// caching the result so later candidates reuse it. The finally block adds the elapsed time
        /// to the timer on every return and on exceptions.
        /// </summary>
        private string GetFileHash(string path, Blob b)
        {
            int calcHashTimerStart = Environment.TickCount;

            try
            {
                if (b.Size == 0)
                    return NODATA_HASH;

                if (b.Hash != null)
                    return b.Hash;

                mReader.SaveBlobToFile(path, b);
                b.Hash = BaseServices.CalcHashCode(b.TmpFile);
                return b.Hash;
            }
            finally
            {
                ImportTimers.Get().CalcHashTimer += Environment.TickCount - calcHashTimerStart;
            }
        }

        private void SetRevisionAsCopied(
            string path, RevisionInfo revInfo, int fSProtection)
        {
            // The item id is recorded between the two copies, so any later candidate with the same
            // item id is refused.
            mServerTree.Copy(path, revInfo, fSProtection);
            AddItemAlreadyLoaded(revInfo.ItemId);
            mTreeOps.Copy(path, revInfo, fSProtection);
        }

        private bool IsItemAlreadyLoaded(long itemId)
        {
            return GetRepeatedItemIdChecker().IsItemAlreadyLoaded(itemId);
        }

        private void AddItemAlreadyLoaded(long itemId)
        {
            GetRepeatedItemIdChecker().AddItemAlreadyLoaded(itemId);
        }

        /// <summary>
        /// Built on first use from the server tree root and then reused for the rest of this
        /// applier's life.
        /// </summary>
        private AlreadyLoadedItemChecker GetRepeatedItemIdChecker()
        {
            if (mRepeatedItemIdChecker == null)
            {
                mRepeatedItemIdChecker = new AlreadyLoadedItemChecker(mServerTree.Root);
            }

            return mRepeatedItemIdChecker;
        }

        AlreadyLoadedItemChecker mRepeatedItemIdChecker = null;
        /// <summary>
        /// Set by each ApplyChanges call and read by the overrides and the parent-copy logic during
        /// that call.
        /// </summary>
        long[] mMerges = null;

        /// <summary>
        /// Returned for zero-size blobs without computing anything.
        /// </summary>
        const string NODATA_HASH = "1B2M2Y8AsgTpgAmY7PhCfg==";

        readonly ImportFileReader mReader;
        readonly BlobCollection mBlobCollection;

        static readonly L.ILog mLog = L.LogManager.GetLogger("fast-import");
    }
}
