/*
 * Replays parsed commits and tags into a repository through the server's item, marker and
 * repository handlers. For each commit, ImportCommit resolves its marks to changeset ids through
 * the shared MarkCsetMap and loads the parent's tree. It then applies the commit's changes to a
 * pending change tree, optionally uploads file data, checks in, and patches the cached tree with
 * the result. Finally it records the new mark-to-changeset pair. ImportTag resolves a tag's mark
 * through that same map, so a tag finds its commit only if that commit was imported earlier. The
 * pending change tree object is shared with the uploader, which writes revision ids, sizes and
 * hashes into it before check-in.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Import;
using Codice.Client.BaseCommands.FastCommon;
using Codice.Client.Common;
using Codice.Utils;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class FullImport
    {
        /// <summary>
        /// Every handler is obtained for repInfo.Server. mTreeOps, mReader and mBlobCollection are
        /// handed to the uploader, so the uploader and this class work on the same pending tree,
        /// reader and blob set.
        /// </summary>
        internal FullImport(
            RepositoryInfo repInfo,
            ICmdNotifier notifier,
            BlobCollection blobCollection,
            ImportFileReader reader,
            MarkCsetMap csetIds,
            bool bImportData,
            bool bCheckTrees,
            bool bMadeUpData,
            string directoryData,
            string branchSeparator)
        {
            mNotifier = notifier;
            mReader = reader;

            mBlobCollection = blobCollection;
            // Resolves the branch each commit is checked in to, using branchSeparator.
            mBranchOperations = new BranchOperations(repInfo, branchSeparator);
            mMarkerHandler = CmConnection.Get().GetMarkerHandler(repInfo.Server);
            mCsetIds = csetIds;
            mbImportData = bImportData;
            mbCheckTrees = bCheckTrees;

            mRepInfo = repInfo;
            mItemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);

            mCheckinImporter = new CheckinImporter(
                repInfo,
                mItemHandler,
                CmConnection.Get().GetRepositoryHandler(mRepInfo.Server));

            mTreeOps = new ImportTreeOperations();
            mTreeLoader = new TreeLoader(mRepInfo);

            mUploader = new ImportUploader(
                repInfo, mItemHandler, mBlobCollection, mTreeOps, mReader,
                bMadeUpData, directoryData);
        }

        public void ImportCommit(Commit c)
        {
            // A changeset already mapped to this mark means the commit was imported before, so it
            // is skipped. The -1 value means not yet imported.
            long csetId = mCsetIds.GetCsetIdFromMark(c.CsetMark);

            if (csetId != -1)
            {
                NotifyMessage(string.Format(
                    "Skipping cset {0}", csetId));

                mLog.DebugFormat("Skipping cset mark {0} csetId {1}@{2} "
                    + "because it was already imported",
                    c.CsetMark, csetId, c.BranchName);

                return;
            }

            // A commit whose from mark is -1 starts from changeset 0. Otherwise the parent
            // changeset is looked up by its mark in the map.
            long parentCsetId = -1;
            if (!c.FromMark.Equals(-1))
            {
                parentCsetId = mCsetIds.GetCsetIdFromMark(c.FromMark);
            }
            else
            {
                parentCsetId = 0;
            }

            // When the loader returns no tree, the commit is skipped without notice and its mark
            // is not recorded.
            ServerTree serverTree = LoadServerTree(parentCsetId);

            if (serverTree == null)
                return;

            try
            {
                int t = Environment.TickCount;
                // The changeset ids of the merge sources are passed to the applier along with the
                // commit's changes.
                long[] mergedSourceChangesetIds = GetMergedSourceChangesetIds(c);

                FastChangeApplier changeApplier = new FastChangeApplier(
                    mTreeOps, serverTree, mTreeLoader, mBlobCollection, mReader);

                changeApplier.ApplyChanges(c, mergedSourceChangesetIds);

                CheckinImporter.FillCheckinDataFields(mTreeOps.GetInternalChangesTree());
                // Timer values are TickCount deltas in milliseconds, accumulated in the
                // process-wide ImportTimers.
                ImportTimers.Get().ProcessChangesTimer += Environment.TickCount - t;

                // Upload has to happen before check-in, because the uploader stores the new
                // revision ids, sizes and hashes on the pending tree that PerformCheckin sends.
                if (mbImportData)
                {
                    mUploader.UploadData(c);
                }

                t = Environment.TickCount;
                // Can preset c.CsetId from a comment such as "Changeset: 42 ...". If c.CsetId is
                // still -1 after check-in, the changeset id the server created is adopted.
                SetCsetNumberFromComment(c);

                CheckinSource checkinSource = BuildCheckinSource(
                    c.CsetId, parentCsetId, c.Comment, c.UtcTicks, BuildPendingMergeLinks(c));

                CheckinImporter.FillCheckinDataFields(mTreeOps.GetInternalChangesTree());

                // The check-in carries the commit's mark as text, the branch resolved from the
                // commit, and its author and committer.
                CheckInResult result = mCheckinImporter.PerformCheckin(
                     checkinSource,
                     mTreeOps.GetInternalChangesTree(),
                     c.CsetMark.ToString(),
                     mBranchOperations.GetBranch(c),
                     c.Author,
                     c.Committer);

                TreeNode resultTree = result.Tree.Data;

                ImportTimers.Get().CheckinTimer += Environment.TickCount - t;

                if (c.CsetId == -1)
                {
                    c.CsetId = result.CreatedChangesetId;
                }

                // The progress message reports the final changeset id, the processed count and the
                // total elapsed time.
                NotifyMessage(string.Format("Processing changeset {0}. " +
                    "Processed {1} csets. Elapsed {2}",
                    c.CsetId, ImportTimers.Get().ProcessedChangesetsCount,
                    TimeSpan.FromMilliseconds(
                    ImportTimers.Get().TotalTimer)));

                t = Environment.TickCount;
                // Brings the cached server tree up to the checked-in state, so that
                // UpdateBlobCollection and the optional tree check see the new revisions.
                CheckinImporter.UpdateTree(serverTree, resultTree, mTreeLoader);
                ImportTimers.Get().UpdatingResultTree += Environment.TickCount - t;

                // Optional verification that compares the locally maintained tree with the full
                // recursive tree the server reports for the new changeset.
                if (mbCheckTrees)
                {
                    TreeNode serverRealTree = mItemHandler.GetChangesetTree(
                        mRepInfo.Id,
                        c.CsetId,
                        "/",
                        TreeOptions.Recursive).Data;

                    serverTree.CheckTreeContent(serverRealTree);
                }

                // Attaches the revision of each modified path to its blob in the shared blob
                // collection.
                UpdateBlobCollection(c, serverTree);
            }
            catch (Exception)
            {
                // The parent id is looked up again only to build the error message. The original
                // exception is rethrown unchanged.
                long parentCsId = mCsetIds.GetCsetIdFromMark(c.FromMark);
                NotifyMessage("Error processing changeset mark " + c.CsetMark +
                    ". Parent cset mark: " + c.FromMark +
                    ". Parent cset: " + parentCsId);

                throw;
            }

            // Reached only after a successful check-in, so only completed commits are recorded and
            // skipped on a later run.
            mCsetIds.Add(c.CsetMark, c.CsetId);

            // Counts only commits that were actually checked in, not skipped ones. For example,
            // the 100th and 200th imports each write a progress line.
            if ((++mCsetCount % 100) == 0)
            {
                mLog.InfoFormat("{0} csets imported. {1} ms load tree. {2} ms checkin",
                    mCsetCount, mGetTreeTime, mCheckinTime);
            }
        }

        public void ImportTag(Tag t)
        {
            // A tag whose commit mark has no changeset yet is skipped with a warning.
            long csetId = mCsetIds.GetCsetIdFromMark(t.CsetMark);

            if (csetId == -1)
            {
                mLog.WarnFormat("Can't find cset mark {0} for tag {1}",
                    t.CsetMark, t.Name);
                return;
            }

            // An existing label with the same name is never changed. If it is on the same
            // changeset, the tag is skipped quietly. If it is on a different changeset, an error
            // is logged and the tag is skipped.
            MarkerInfo markerInfo = mMarkerHandler.GetMarkerInfoByName(mRepInfo.Id, t.Name);

            if (markerInfo != null)
            {
                if (markerInfo.Changeset == csetId)
                {
                    mLog.DebugFormat("Skipping label {0} because it was already applied",
                        t.Name);
                    return;
                }

                mLog.ErrorFormat("Label {0} has been already applied to cset {1} and now it is trying to apply it to cset {2}. Skipping.", 
                    t.Name, markerInfo.Changeset, csetId);
                return;
            }

            markerInfo = new MarkerInfo();

            markerInfo.RepId = mRepInfo.Id;
            markerInfo.Name = t.Name;
            // The comment is normalized the same way as check-in comments.
            markerInfo.Comment = CheckinImporter.GetComment(t.Comment);
            markerInfo.Changeset = csetId;

            // The tag's UtcTicks become the marker's date.
            mMarkerHandler.CreateMarker(mRepInfo.Id, markerInfo, (ulong)t.UtcTicks);
        }

        internal void ResetRepositoryDate(long utcTicks)
        {
            mCheckinImporter.ResetRepositoryDate(utcTicks);
        }

        /// <summary>
        /// Builds one merge link per merge source, in MergeMarks order, and returns an empty array
        /// when there are none. A plain merge carries a base of -1. An interval source also
        /// resolves its base mark and becomes an interval cherry-pick.
        /// </summary>
        PendingMergeLink[] BuildPendingMergeLinks(Commit c)
        {
            if (c.MergeMarks == null)
                return new PendingMergeLink[0];

            PendingMergeLink[] result = new PendingMergeLink[c.MergeMarks.Count];

            for (int i = 0; i < c.MergeMarks.Count; i++)
            {
                Commit.MergeSource mergeSource = c.MergeMarks[i];

                long merge_merge_baseId = -1;
                long merge_merge_sourceId =
                    mCsetIds.GetCsetIdFromMark(mergeSource.Source);
                MergeType merge_type = MergeType.Merge;

                if (mergeSource.Type == Commit.MergeType.Interval)
                {
                    merge_merge_baseId = mCsetIds.GetCsetIdFromMark(mergeSource.Base);
                    merge_type = MergeType.IntervalCherrypick;
                }

                result[i] = new PendingMergeLink(
                    merge_merge_baseId, merge_merge_sourceId, merge_type);
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no merge sources. The ids follow
        /// the order of MergeMarks.
        /// </summary>
        long[] GetMergedSourceChangesetIds(Commit c)
        {
            if (c.MergeMarks == null || c.MergeMarks.Count == 0)
                return null;

            List<long> listResult = new List<long>();
            foreach (Commit.MergeSource mergeSource in c.MergeMarks)
            {
                listResult.Add(mCsetIds.GetCsetIdFromMark(mergeSource.Source));
            }

            return listResult.ToArray();
        }

        void NotifyMessage(string s)
        {
            mNotifier.NotifyMessage(s);
        }

        /// <summary>
        /// Takes the first word after the "Changeset: " prefix. For example, "Changeset: 42 fix
        /// build" yields 42. A number that doesn't parse only logs a warning and leaves CsetId
        /// unchanged.
        /// </summary>
        void SetCsetNumberFromComment(Commit c)
        {
            if (!c.Comment.StartsWith("Changeset: "))
                return;

            string csetString = c.Comment.Substring("Changeset: ".Length);
            int iSpacePos = csetString.IndexOf(' ');
            if (iSpacePos > 0)
            {
                csetString = csetString.Substring(0, iSpacePos);
            }

            long csetNumber = -1;
            try
            {
                csetNumber = long.Parse(csetString);
            }
            catch (Exception e)
            {
                mLog.WarnFormat("Error extracting cset number from {0}. {1}",
                    c.Comment, e.Message);
                return;
            }

            // Zero is accepted without asking the server.
            if (csetNumber == 0)
            {
                c.CsetId = csetNumber;
                return;
            }

            // Any other number is kept only if the repository has no changeset with that number
            // yet.
            ChangesetInfo cInfo = mItemHandler.GetChangesetInfo(
                mRepInfo.Id, csetNumber);

            if (cInfo != null)
            {
                mLog.WarnFormat("The extrated cset number {0} already exists " +
                    "so it will not be reused." +
                    "Extracted cset number from: {1}", csetNumber, c.Comment);
                return;
            }

            c.CsetId = csetNumber;
        }

        /// <summary>
        /// Considers only ModifiedContent changes. A path that is missing from the updated tree, or
        /// a blob that is not in the collection, is logged and skipped, and the remaining changes
        /// are still processed.
        /// </summary>
        void UpdateBlobCollection(Commit c, ServerTree serverTree)
        {
            if (c.Changes == null || c.Changes.Count == 0)
                return;

            foreach (Commit.Change change in c.Changes)
            {
                if (!(change is Codice.Client.BaseCommands.Import.ImportCommit.ModifiedContent))
                    continue;

                Codice.Client.BaseCommands.Import.ImportCommit.ModifiedContent mod =
                    change as Codice.Client.BaseCommands.Import.ImportCommit.ModifiedContent;

                TreeNode node = serverTree.Find(mod.Path);

                if (node == null)
                {
                    mLog.WarnFormat("Can't find item for path {0} in tree. Its blob won't be uploaded! cs mark: {1}",
                        mod.Path, c.CsetMark);
                    continue;
                }

                Blob blob = mBlobCollection.GetBlob(mod.Blob);

                if (blob == null)
                {
                    mLog.WarnFormat("Can't find blob {0} for cset mark {1} (csId:{2}) path {3}",
                                mod.Blob, c.CsetMark,
                                c.CsetId, mod.Path);
                    continue;
                }

                blob.AddRevInfo(node.RevInfo);
            }
        }

        /// <summary>
        /// The comment goes through CheckinImporter.GetComment, like tag comments. The merge links
        /// are wrapped in their serialized form.
        /// </summary>
        CheckinSource BuildCheckinSource(long newCsetId, long parentCset, string comment, long utcTicks,
            PendingMergeLink[] mergelinks)
        {
            return new CheckinSource()
            {
                pendingMergeLinks = new SerializedPendingMergeLinks(mergelinks),
                utcTimeTicks = (ulong)utcTicks,
                comment = CheckinImporter.GetComment(comment),
                parentCset = parentCset,
                newCsetId = newCsetId
            };
        }

        /// <summary>
        /// Wraps the loader's working tree for csId. A null result is passed back so that
        /// ImportCommit can skip the commit.
        /// </summary>
        ServerTree LoadServerTree(long csId)
        {
            TreeNode treeNode = mTreeLoader.GetWorkingTree(csId);

            if (treeNode == null)
                return null;

            return new ServerTree(treeNode);
        }

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("fast-import");

        bool mbImportData;
        bool mbCheckTrees;
        /// <summary>
        /// Number of commits checked in by this instance, used only for the periodic progress log.
        /// </summary>
        int mCsetCount = 0;
        int mGetTreeTime = 0;
        int mCheckinTime = 0;

        ICmdNotifier mNotifier;
        BranchOperations mBranchOperations;
        ImportUploader mUploader;
        BlobCollection mBlobCollection;
        MarkCsetMap mCsetIds;
        IMarkerHandler mMarkerHandler;
        ImportFileReader mReader;

        CheckinImporter mCheckinImporter;
        ImportTreeOperations mTreeOps;

        RepositoryInfo mRepInfo;
        IItemHandler mItemHandler;
        TreeLoader mTreeLoader;
    }
}
