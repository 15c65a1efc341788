/*
 * Turns the user's resolved file-conflict results into new server revisions before a merge-to
 * commit. It walks writable xlink conflicts depth first, building each child mount id from the
 * source xlink GUID and the parent mount id, starting at NOT_LOADED_ROOT. At each level, every
 * file conflict must have a result file in solvedFileConflicts under that mount id and the
 * destination item id. It becomes an IntermediateFileConflict whose size and hash come from the
 * result file. Results that differ from the destination content get new revision ids and are
 * uploaded. Child entries are appended to the xlink conflict's ResolvedConflicts; root entries are
 * returned to the caller.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    internal static class MergeToFileConflictApplier
    {
        internal static List<IntermediateFileConflict> ApplyMergeToFileConflictResolutions(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            return ApplyMountFileConflictResolutions(
                     MountPointId.NOT_LOADED_ROOT,
                     mergeSource, 
                     mergeResult,
                     solvedConflicts,
                     solvedFileConflicts);
        }

        static List<IntermediateFileConflict> ApplyMountFileConflictResolutions(
            MountPointId mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            int index = 0;
            while (index < solvedConflicts.Count)
            {
                ClientWritableXlinkConflict xlinkConflict = solvedConflicts[index] as ClientWritableXlinkConflict;

                if (xlinkConflict == null)
                {
                    index++;
                    continue;
                }

                // This mount id is the lookup key for the xlink's result files, and it is also
                // passed down as the parent of deeper xlinks.
                MountPointId xlinkMount = MountPointId.BuildForXlink(xlinkConflict.Src.Xlink.GUID, mount);

                List<IntermediateFileConflict> xlinkResolvedFileConflicts = ApplyMountFileConflictResolutions(
                    xlinkMount, xlinkConflict.XlinkMergeSource, xlinkConflict.XlinkMergeResult,
                    xlinkConflict.ResolvedConflicts, solvedFileConflicts);

                // Appended to the xlink conflict so the committer sends them with the child commit
                // and the cleaner can find them on failure.
                if (xlinkResolvedFileConflicts.Count > 0)
                    xlinkConflict.ResolvedConflicts.AddRange(xlinkResolvedFileConflicts);

                index++;
            }

            // This level's file conflicts are handled only after all its xlink children have been
            // handled.
            return ApplyFileConflictResolutions(mount, mergeSource.repInfo,
                mergeResult.ResultConflicts.FileConflicts, solvedFileConflicts);
        }

        static List<IntermediateFileConflict> ApplyFileConflictResolutions(
            MountPointId mount,
            RepositoryInfo repInfo,
            MergeConflictArray fileConflicts,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            List<IntermediateFileConflict> intermediateFileConflicts = new List<IntermediateFileConflict>();

            // With no file conflicts, no item handler is fetched and nothing is uploaded.
            if (fileConflicts.Count == 0)
                return intermediateFileConflicts;

            List<RevisionInfo> revInfoToUpload = new List<RevisionInfo>();
            List<string> filesToUpload = new List<string>();

            foreach (FileConflict fileConflict in fileConflicts)
            {
                string resultFile;
                // Any conflict without a result file aborts the operation before this level
                // uploads anything. Child levels handled earlier have already uploaded their
                // files.
                if (!solvedFileConflicts.TryGetResultFile(mount,
                    fileConflict.Dst.RevInfo.ItemId, out resultFile))
                {
                    throw new CmClientException("MERGE_TO_PENDING_FILE_CONFLICTS");
                }

                IntermediateFileConflict intermediateFileConflict =
                    BuildIntermediateFileConflict(fileConflict, resultFile);

                // An entry is kept for every conflict, including ones whose content ends up
                // unchanged.
                intermediateFileConflicts.Add(intermediateFileConflict);

                // A result whose hash equals the destination revision's hash gets no new id and no
                // upload.
                if (intermediateFileConflict.ResultRevision.Hash == fileConflict.Dst.RevInfo.Hash)
                    continue;

                revInfoToUpload.Add(intermediateFileConflict.ResultRevision);
                filesToUpload.Add(resultFile);
            }

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            // Ids must be assigned before the upload because the uploader takes revInfo.Id.
            // revInfoToUpload and filesToUpload are parallel lists, matched by index.
            SetNewRevisionIds(repInfo, revInfoToUpload, itemHandler);
            UploadResultFiles(repInfo, revInfoToUpload, filesToUpload);

            return intermediateFileConflicts;
        }

        static IntermediateFileConflict BuildIntermediateFileConflict(
            FileConflict fileConflict,
            string resultFile)
        {
            // Starts from the destination revision returned by RevisionInfoCloner, then overwrites
            // its size and hash with values computed from the result file.
            RevisionInfo resultRevision = RevisionInfoCloner.CloneRevision(
                fileConflict.Dst.RevInfo);

            BaseServices.CalcFileInfo(resultFile, out resultRevision.Size, out resultRevision.Hash);

            IntermediateFileConflict intermediateFileConflict =
                new IntermediateFileConflict(fileConflict);

            intermediateFileConflict.SetResultRevision(resultRevision);

            return intermediateFileConflict;
        }

        static void SetNewRevisionIds(
            RepositoryInfo repInfo,
            List<RevisionInfo> revInfoToUpload,
            IItemHandler itemHandler)
        {
            if (revInfoToUpload.Count == 0)
                return;

            // One request reserves exactly Count ids, and they are assigned to the revisions by
            // position.
            IList newIds = itemHandler.GetNewRepositoryIds(
                repInfo.Id, revInfoToUpload.Count);

            for (int i = 0; i < revInfoToUpload.Count; i++)
                revInfoToUpload[i].Id = (long)newIds[i];
        }

        static void UploadResultFiles(
            RepositoryInfo repInfo,
            List<RevisionInfo> revInfoToUpload, List<string> filesToUpload)
        {
            // Each file is queued with its revision's size, id and type; Flush runs once after all
            // files are queued.
            FileUploader uploader = FileUploader.BuildBasicUploader(repInfo);

            for (int i = 0; i < revInfoToUpload.Count; i++)
            {
                RevisionInfo revInfo = revInfoToUpload[i];

                uploader.UploadFile(
                    repInfo, filesToUpload[i],
                    revInfo.Size, revInfo.Id, revInfo.Type, false);
            }

            uploader.Flush();
        }
    }
}
