/*
 * Runs a merge-to commit end to end and undoes its side effects if any step fails. It first checks
 * for pending conflicts, then uploads the user's file-conflict results and appends the resulting
 * entries to solvedConflicts. When the source changeset id is negative, it also appends the
 * entries returned by MergeToPromoteShelveCopiedFiles. It then commits through MergeToCommitter. A
 * commit failure deletes the changesets already recorded as created, and any failure removes the
 * uploaded revisions from the server. Local result files are deleted only after a successful
 * commit.
 */
using System;
using System.Collections.Generic;

using Codice.LogWrapper;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;

namespace Codice.Client.BaseCommands.Merge.MergeTo
{
    public static class MergeToApplier
    {
        public static ClientMergeToResult ApplyMergeTo(
            MergeSource mergeSource,
            MergeResult mergeResult,
            MergeConflictArray solvedConflicts,
            string comment,
            MergeSolvedFileConflicts solvedFileConflicts,
            IOperationsHandler opHandler)
        {
            // This check runs before the try block, so if it throws, nothing has been uploaded and
            // no cleanup runs.
            MergeToPendingsConflictChecker.CheckMergeToPendingConflicts(
                mergeSource, mergeResult, solvedConflicts, solvedFileConflicts);

            try
            {
                // The returned IntermediateFileConflict entries are appended to solvedConflicts so
                // the commit sends them. The outer catch can also find their uploaded revisions
                // here and remove them.
                solvedConflicts.AddRange(
                    MergeToFileConflictApplier.ApplyMergeToFileConflictResolutions(
                        mergeSource, mergeResult, solvedConflicts, solvedFileConflicts));

                // A negative source changeset id is the only case that adds the entries from
                // MergeToPromoteShelveCopiedFiles.Promote.
                if (mergeSource.srcCsetId < 0)
                {
                    solvedConflicts.AddRange(
                        MergeToPromoteShelveCopiedFiles.Promote(mergeSource, mergeResult));
                }

                // The result is created before the commit because the committer fills its
                // CreatedCsets and NeededMerges lists in place. The catch below can then still
                // reach the changesets created before the failure.
                ClientMergeToResult result = new ClientMergeToResult();

                try
                {
                    result.MergeToResult = MergeToCommitter.CommitMergeTo(
                        mergeSource, solvedConflicts, comment,
                        result.CreatedCsets, result.NeededMerges,
                        opHandler);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Error checking in the merge-to. Error:{0}", ex.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);

                    // Deletes the changesets recorded so far, then rethrows so the outer catch
                    // also removes the uploaded revisions.
                    DeletedCreatedXlinkChangesets(result.CreatedCsets);
                    throw;
                }

                // Runs only on the success path; a failed commit leaves the local result files in
                // place.
                MergeToFileConflictCleaner.DeleteMergeToFileConflictsLocalData(solvedFileConflicts);
                return result;
            }
            catch
            {
                // Reached by any exception from the file-conflict upload, the promotion or the
                // commit. It removes the server data referenced by solvedConflicts, then rethrows
                // the original exception.
                MergeToFileConflictCleaner.DeleteMergeToFileConflictsServerData(
                    mergeSource, solvedConflicts);

                throw;
            }
        }

        /// <summary>
        /// Deletes each recorded changeset in its own try block, so one failed deletion is logged
        /// and skipped rather than hiding the exception being rethrown. Each changeset uses the
        /// item handler of its own mount's server, since xlinked repositories may live on other
        /// servers.
        /// </summary>
        static void DeletedCreatedXlinkChangesets(
            List<ClientMergeToResult.CreatedCsInfo> createdXlinkChangesets)
        {
            if (createdXlinkChangesets.Count == 0)
                return;

            foreach (ClientMergeToResult.CreatedCsInfo cs in createdXlinkChangesets)
            {
                try
                {
                    IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                        cs.Mount.RepSpec.Server);

                    RepositoryInfo repInfo = RepositorySpecResolverProvider.Get()
                        .GetRepInfo(cs.Mount.RepSpec);

                    itemHandler.DeleteChangeset(repInfo.Id, cs.ChangesetId);

                    mLog.InfoFormat("Deleted changeset in merge-to rollback (cs:{0}@rep:{1})",
                        cs.ChangesetId, cs.Mount.RepSpec.Name);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Error deleting changeset in merge-to rollback (cs:{0}@rep:{1}). Error:{2}",
                        cs.ChangesetId, cs.Mount.RepSpec.Name, ex.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Shared by every method here, under the "MergeTo" logger name.
        /// </summary>
        static ILog mLog = LogManager.GetLogger("MergeTo");
    }
}
