/*
 * Removes data left by file-conflict resolution. On success, the local result files listed by
 * solvedFileConflicts are deleted. On failure, the revisions uploaded for IntermediateFileConflict
 * entries are removed from the server, one repository at a time, walking down writable xlink
 * conflicts.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    public static class MergeToFileConflictCleaner
    {
        public static void DeleteMergeToFileConflictsLocalData(MergeSolvedFileConflicts solvedFileConflicts)
        {
            BaseServices.DeleteTmpFiles(solvedFileConflicts.GetAllFiles());
        }

        /// <summary>
        /// Collects this level's intermediate file conflicts. Xlink conflicts whose ResultDiff is
        /// already set are skipped without descending into them. The others are cleaned recursively
        /// with the xlink's own merge source and resolved conflicts.
        /// </summary>
        internal static void DeleteMergeToFileConflictsServerData(
            MergeSource mergeSource,
            MergeConflictArray solvedConflicts)
        {
            List<IntermediateFileConflict> rootFileConflictsToDeleteFromServer =
                new List<IntermediateFileConflict>();

            for (int i = 0; i < solvedConflicts.Count; i++)
            {
                IntermediateFileConflict fileConflict = solvedConflicts[i] as IntermediateFileConflict;
                if (fileConflict != null)
                {
                    rootFileConflictsToDeleteFromServer.Add(fileConflict);
                    continue;
                }

                ClientWritableXlinkConflict xlinkConflict = solvedConflicts[i] as ClientWritableXlinkConflict;
                if (xlinkConflict == null)
                    continue;

                if (xlinkConflict.ResultDiff != null)
                    continue;

                DeleteMergeToFileConflictsServerData(xlinkConflict.XlinkMergeSource, xlinkConflict.ResolvedConflicts);
            }

            // This level's revisions are removed in a single call against this level's repository,
            // even when the list is empty.
            DeleteFileConflictsServerData(mergeSource.repInfo, rootFileConflictsToDeleteFromServer);
        }

        static void DeleteFileConflictsServerData(
            RepositoryInfo repInfo,
            List<IntermediateFileConflict> solvedFileConflicts)
        {
            List<UploadedDataCleaner.DataInfo> revsToRemove = new List<UploadedDataCleaner.DataInfo>();
            foreach (IntermediateFileConflict conflict in solvedFileConflicts)
            {
                // Each uploaded revision is identified to the cleaner by its result revision id
                // and size.
                revsToRemove.Add(new UploadedDataCleaner.DataInfo(
                    conflict.ResultRevision.Id, conflict.ResultRevision.Size));
            }

            UploadedDataCleaner.RemoveUploadedFiles(repInfo, revsToRemove);
        }
    }
}
