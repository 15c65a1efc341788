/*
 * Promotes files whose revisions have branch id -1 and are not directories, and that the merge
 * adds or modifies, into intermediate file conflicts with new revision ids. Their content is
 * downloaded to temp files, given fresh ids, size and hash, and uploaded as new revisions.
 * Resolved writable xlinks are processed first, and each one's promoted conflicts are appended to
 * that xlink conflict's ResolvedConflicts. The returned list holds only the root mount's
 * promotions. Temp files are deleted in a finally block, even when the download or upload fails.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    internal static class MergeToPromoteShelveCopiedFiles
    {
        internal static List<IntermediateFileConflict> Promote(
            MergeSource mergeSource,
            MergeResult mergeResult)
        {
            return PromoteMount(
                mergeSource,
                mergeResult);
        }

        static List<IntermediateFileConflict> PromoteMount(
            MergeSource mergeSource,
            MergeResult mergeResult)
        {
            foreach (ClientWritableXlinkConflict xlinkConflict in mergeResult.ResultConflicts.WritableXlinkConflicts)
            {
                // Unresolved xlinks, or ones without a merge source, are skipped silently; nothing
                // is promoted inside them.
                if (!xlinkConflict.IsResolved() || xlinkConflict.XlinkMergeSource == null)
                {
                    // so we cannot compute the xlinks merges at all
                    // this happens for example for circular xlinks
                    continue;
                }

                // Promotions inside an xlink are stored on its conflict rather than in the
                // returned list, so each mount's results stay with that mount.
                xlinkConflict.ResolvedConflicts.AddRange(PromoteMount(
                    xlinkConflict.XlinkMergeSource,
                    xlinkConflict.XlinkMergeResult));
            }

            List<DiffChanged> copiedFilesToPromote = new List<DiffChanged>();
            AddShelveAddedFiles(mergeResult.ResultConflicts.AddsToApply, copiedFilesToPromote);
            AddShelveModifiedFiles(mergeResult.ResultConflicts.FilesModifiedOnSource, copiedFilesToPromote);
            // Added files are collected before modified ones, and this order fixes the order of
            // new ids and of the returned conflicts.
            return PromoteShelveCopiedFiles(mergeSource.repInfo, copiedFilesToPromote);
        }

        static List<IntermediateFileConflict> PromoteShelveCopiedFiles(
            RepositoryInfo repInfo,
            List<DiffChanged> copiedToPromote)
        {
            // An empty list skips the connection, the id reservation and the uploader entirely.
            if (copiedToPromote.Count == 0)
                return new List<IntermediateFileConflict>(0);

            IItemHandler itemHandler = Client.Common.CmConnection.Get().GetItemHandler(repInfo.Server);

            // Maps each source revision id to its temp file. It is filled during the download, so
            // the finally block can delete even a partial set.
            Dictionary<long, string> tmpFileByRevId = new Dictionary<long, string>();
            try
            {
                DownloadCopiedFilesContent(repInfo, copiedToPromote, tmpFileByRevId, itemHandler);
                return BuildPromoted(repInfo, copiedToPromote, tmpFileByRevId, itemHandler);
            }
            finally
            {
                DeleteTmpFiles(tmpFileByRevId.Values);
            }
        }

        static void DownloadCopiedFilesContent(
            RepositoryInfo repInfo,
            List<DiffChanged> copiedToPromote,
            Dictionary<long, string> tmpFileByRevId,
            IItemHandler itemHandler)
        {
            BaseCommands.Download.FileDownloader downloader =
                new BaseCommands.Download.FileDownloader(true);

            RepositorySpec repSpec = repInfo.GetRepSpec();

            foreach (DiffChanged diffChanged in copiedToPromote)
            {
                string tmpFile = BaseServices.GetTmpFilePath();
                // The temp path is registered before its download is queued, so it gets deleted
                // even if the download fails.
                tmpFileByRevId[diffChanged.RevInfo.Id] = tmpFile;

                BaseCommands.Download.DownloadFileInfo dwnInfo =
                    new BaseCommands.Download.DownloadFileInfo(
                        repSpec, diffChanged.RevInfo,
                        false, tmpFile, false);

                // Symlink revisions get their content written into the temp file, so it can be
                // hashed and uploaded like a regular file.
                dwnInfo.bWriteSymlinkContentToFile = true;
                downloader.Download(itemHandler, repSpec, dwnInfo);
            }

            // Queued downloads are carried out here, and the temp files only hold content after
            // this call.
            downloader.DownloadAll();
        }

        static List<IntermediateFileConflict> BuildPromoted(
            RepositoryInfo repInfo,
            List<DiffChanged> copiedToPromote,
            Dictionary<long, string> tmpFileByRevId,
            IItemHandler itemHandler)
        {
            List<IntermediateFileConflict> result =
                new List<IntermediateFileConflict>(copiedToPromote.Count);

            // Reserves as many new revision ids as there are files in one call. Index i of this
            // list pairs with copiedToPromote[i].
            System.Collections.IList newRevIds = itemHandler.GetNewRepositoryIds(
                repInfo.Id, copiedToPromote.Count);

            FileUploader fileUploader = FileUploader.BuildBasicUploader(repInfo);

            for (int i = 0; i < copiedToPromote.Count; i++)
            {
                DiffChanged copied = copiedToPromote[i];

                string contentPath;
                // Every promoted file must have been downloaded, which the loop above guarantees
                // for each entry.
                CmAssert.AssertTrue(
                    tmpFileByRevId.TryGetValue(copied.RevInfo.Id, out contentPath));

                IntermediateFileConflict iConflict =
                    BuildPromotedIntermediateFileConflict(
                        copied, contentPath, (long)newRevIds[i]);

                // Uploads the downloaded content under the new revision id, using the size
                // computed from that content.
                fileUploader.UploadFile(
                    repInfo, contentPath, iConflict.ResultRevision.Size,
                    iConflict.ResultRevision.Id, iConflict.ResultRevision.Type,
                    false);

                result.Add(iConflict);
            }

            // Flush sends any uploads still buffered before the conflicts are handed back.
            fileUploader.Flush();

            return result;
        }

        static IntermediateFileConflict BuildPromotedIntermediateFileConflict(
            DiffChanged copied,
            string contentPath,
            long newId)
        {
            // The clone leaves the merge's own revision untouched. Only the copy gets the new id
            // and the size and hash recomputed from the content.
            RevisionInfo shelveRevInfo = RevisionInfoCloner.CloneRevision(copied.RevInfo);
            shelveRevInfo.Id = newId;

            BaseServices.CalcFileInfo(contentPath, out shelveRevInfo.Size, out shelveRevInfo.Hash);

            // The base of the new diff is the copied diff's base, or the copied revision itself
            // when it has none, as for an added file.
            DiffChanged shelveNewDiff = new DiffChanged(
                copied.Base ?? copied.RevInfo,
                -1, copied.Path, copied.ParentItemId, Difference.DiffNodeStatus.Changed);

            IntermediateFileConflict iConflict = new IntermediateFileConflict(copied, shelveNewDiff);

            iConflict.SetResultRevision(shelveRevInfo);

            return iConflict;
        }

        static void DeleteTmpFiles(System.Collections.Generic.ICollection<string> tmpFiles)
        {
            foreach (string tmpFile in tmpFiles)
                BaseServices.DeleteTmpFile(tmpFile);
        }

        static void AddShelveAddedFiles(
            List<DiffChanged> addsToApply,
            List<DiffChanged> copiedToPromote)
        {
            foreach (DiffChanged add in addsToApply)
            {
                if (!IsShelveFileRevision(add.RevInfo))
                    continue;

                copiedToPromote.Add(add);
            }
        }

        static void AddShelveModifiedFiles(
            MergeConflictArray filesModifiedOnSource,
            List<DiffChanged> copiedToPromote)
        {
            foreach (FileConflict modified in filesModifiedOnSource)
            {
                if (!IsShelveFileRevision(modified.Src.RevInfo))
                    continue;

                copiedToPromote.Add((DiffChanged)modified.Src);
            }
        }

        /// <summary>
        /// A revision qualifies when it is non-null, has branch id -1 and is not a directory.
        /// </summary>
        static bool IsShelveFileRevision(RevisionInfo rev)
        {
            if (rev == null)
                return false;

            if (rev.BranchId != -1)
                return false;

            return (rev.Type != EnumRevisionType.enDirectory);
        }
    }
}
