/*
 * Works out where the data for missing revisions can be fetched from before a download.
 * CalculateMissingInfo first takes out entries already restoring missing data. It then asks the
 * server for each remaining revision's replication source and groups the entries by source
 * repository. For each source, it translates the current revision ids into the source's ids
 * through object guids. Any entry that cannot be served gets an error text and moves to the
 * Result's failed list, and the input list is changed along the way. Depending on
 * bStopOnException, a failure either propagates or only marks the affected entries as failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

using Codice.Client.Common;
using Codice.LogWrapper;
using Codice.Utils;

using ReplicationSourceInfo = Codice.CM.Common.Replication.ReplicationSourceInfo;

namespace Codice.Client.BaseCommands.Download
{
    internal static class DownloadMissingInfoCalculator
    {
        /// <summary>
        /// Returns null for an empty input. The returned Result's MissingFilesSources can be null
        /// when the replication source query fails without throwing. Failed or filtered entries are
        /// removed from missingFiles as the steps run.
        /// </summary>
        internal static Result CalculateMissingInfo(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles, bool bStopOnException)
        {
            if (missingFiles.Count == 0)
                return null;

            Result result = new Result();

            FilterRestoringMissingDataFiles(
                repInfo,
                missingFiles, result.MissingFilesWithoutAvailableData, bStopOnException);

            // Every entry was already restoring, so the source list stays the empty list created
            // with the Result.
            if (missingFiles.Count == 0)
                return result;

            // TickCount counts milliseconds; the difference is used only for the debug timing log.
            int startTime = Environment.TickCount;

            result.MissingFilesSources = GetMisssingFilesDataSources(
                repInfo,
                missingFiles,
                result.MissingFilesWithoutAvailableData, bStopOnException);

            mLog.DebugFormat("Missing - Calculate sources for {0} missing revisions (--nodata): {1} ms",
                missingFiles.Count,
                Environment.TickCount - startTime);

            // A null list means the source query failed, and every entry has already moved to the
            // failed list.
            if (result.MissingFilesSources == null || missingFiles.Count == 0)
                return result;

            startTime = Environment.TickCount;

            UpdateDownloadRevisionIds(
                repInfo,
                result.MissingFilesSources,
                result.MissingFilesWithoutAvailableData,
                bStopOnException);

            mLog.DebugFormat("Missing - Calculate source Ids for {0} missing revisions (--nodata): {1} ms",
                missingFiles.Count,
                Environment.TickCount - startTime);

            // A source ends up empty when all its files failed during id translation. Dropping it
            // leaves callers only sources that have files to fetch.
            FilterSourcesWithoutFiles(result.MissingFilesSources);
            return result;
        }

        static void FilterRestoringMissingDataFiles(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            // Walking backwards lets RemoveAt run without shifting the entries still to be
            // visited.
            for (int i = missingFiles.Count - 1; i >= 0; i--)
            {
                if (!missingFiles[i].IsRestoringMissingData())
                    continue;

                DownloadFileInfo fileInfo = missingFiles[i];
                // An entry already restoring missing data is not looked up on any source; it fails
                // with the not-found message for the current repository.
                fileInfo.error = DownloadMissingFileErrorMessageBuilder.GetNotFoundOnSourceError(
                    repInfo.Name, repInfo.Server, fileInfo.RevInfo, fileInfo.outputfile);
                filesWithoutAvailableData.Add(fileInfo);
                missingFiles.RemoveAt(i);
            }
        }

        static List<DownloadMissingFilesDataSource> GetMisssingFilesDataSources(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            // A null list means the query failed and the entries were already marked as failed.
            IList replicationSources = GetRepliationSources(
                repInfo,
                missingFiles,
                filesWithoutAvailableData,
                bStopOnException);

            if (replicationSources == null)
                return null;

            return GroupMissingFilesByReplicationSource(
                repInfo,
                missingFiles,
                filesWithoutAvailableData,
                replicationSources);
        }

        static IList GetRepliationSources(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            // The ids go out in missingFiles order, and the answer is read back by the same index
            // in GroupMissingFilesByReplicationSource.
            List<long> revIdToDonwloads = GetRevIdToDonwloads(missingFiles);

            try
            {
                return CmConnection.Get().GetReplicationHandler(repInfo.Server).
                    GetReplicationSourcesForObjects(repInfo.Id, revIdToDonwloads);
            }
            catch (Exception ex)
            {
                if (bStopOnException)
                    throw;

                // No source is known for any entry, so every missing entry fails with the
                // exception message.
                SetAllAsFailedWithCommonError(missingFiles, filesWithoutAvailableData, ex.Message);
                return null;
            }
        }

        static List<DownloadMissingFilesDataSource> GroupMissingFilesByReplicationSource(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            IList replicationSources)
        {
            // The comparer makes two infos with the same repository name, and servers differing
            // only in case, share one data source.
            Dictionary<ReplicationSourceInfo, DownloadMissingFilesDataSource> repositorySources =
                new Dictionary<ReplicationSourceInfo, DownloadMissingFilesDataSource>(
                    new RepositorySourceEqualityComparer());

            // Index i addresses both missingFiles and replicationSources as parallel lists.
            // Walking backwards puts each source's Files in reverse input order: inputs A, B and C
            // with one source give Files [C, B, A].
            for (int i = missingFiles.Count - 1; i >= 0; i--)
            {
                ReplicationSourceInfo replicationSource = (ReplicationSourceInfo)
                    replicationSources[i];

                DownloadFileInfo fileInfo = missingFiles[i];

                // A null entry means no replication source is known for that revision, so the
                // entry is marked failed and collected.
                if (replicationSource == null)
                {
                    fileInfo.error =
                        DownloadMissingFileErrorMessageBuilder.GetNoReplicationSourceError(
                            repInfo, fileInfo.RevInfo, fileInfo.outputfile);
                    filesWithoutAvailableData.Add(fileInfo);
                    continue;
                }

                DownloadMissingFilesDataSource source;
                if (!repositorySources.TryGetValue(replicationSource, out source))
                {
                    source = new DownloadMissingFilesDataSource(
                        BuildRepositorySpec(replicationSource));
                    repositorySources.Add(replicationSource, source);
                }

                source.Files.Add(fileInfo);
            }

            return new List<DownloadMissingFilesDataSource>(repositorySources.Values);
        }

        /// <summary>
        /// Only the name and the server are set, which are the two fields the comparer uses to tell
        /// sources apart.
        /// </summary>
        static RepositorySpec BuildRepositorySpec(ReplicationSourceInfo replSource)
        {
            return new RepositorySpec()
            {
                Name = replSource.RepositoryName,
                Server = replSource.Server
            };
        }

        static void UpdateDownloadRevisionIds(
            RepositoryInfo repInfo,
            List<DownloadMissingFilesDataSource> sources,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            foreach (DownloadMissingFilesDataSource source in sources)
            {
                UpdateDownloadRevisionIds(
                    repInfo,
                    source,
                    filesWithoutAvailableData,
                    bStopOnException);
            }
        }

        static void UpdateDownloadRevisionIds(
            RepositoryInfo repInfo,
            DownloadMissingFilesDataSource source,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            // When a step fails without throwing, only this source's files fail, and the remaining
            // sources are still processed.
            List<long> sourceRevIds = GetSourceRevisionIds(
                repInfo, source, filesWithoutAvailableData, bStopOnException);

            if (sourceRevIds == null)
                return;

            UpdateDownloadRevisionIdWithSourceRevId(
                source, sourceRevIds, filesWithoutAvailableData);
        }

        static List<long> GetSourceRevisionIds(
            RepositoryInfo repInfo,
            DownloadMissingFilesDataSource source,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            // The source repository must resolve first, because its server and id are needed to
            // translate guids into ids there.
            RepositoryInfo sourceRepositoryInfo = GetSourceRepositoryInfo(
                source, filesWithoutAvailableData, bStopOnException);

            if (sourceRepositoryInfo == null)
                return null;

            // Guids are read from the current repository using each file's current download id.
            // The translated ids are later matched back to source.Files by index.
            System.Guid[] revisionGuids = GetRevisionGuids(
                repInfo,
                source.Files, filesWithoutAvailableData, bStopOnException);

            // Null also comes back when source.Files is empty, which leaves nothing to update.
            if (revisionGuids == null)
                return null;

            return GetSourceIdsFromGuids(
                sourceRepositoryInfo, revisionGuids,
                source, filesWithoutAvailableData, bStopOnException);
        }

        static RepositoryInfo GetSourceRepositoryInfo(
            DownloadMissingFilesDataSource source,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            try
            {
                // A null result is handled like an unreachable source rather than as an error.
                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(
                    source.RepSpec);

                if (repInfo != null)
                    return repInfo;

                SetAllAsFailedWithSourceNotAvailable(
                    source.RepSpec, source.Files, filesWithoutAvailableData);
                return null;
            }
            catch (Exception ex)
            {
                // An unreachable or unknown source repository fails the files with the
                // source-not-available message even when bStopOnException is set. Only other
                // errors can be rethrown.
                if (IsUnavailableRepository(ex))
                {
                    SetAllAsFailedWithSourceNotAvailable(
                        source.RepSpec, source.Files, filesWithoutAvailableData);
                    return null;
                }

                if (bStopOnException)
                    throw;

                SetAllAsFailedWithCommonError(
                    source.Files, filesWithoutAvailableData, ex.Message);

                return null;
            }
        }

        /// <summary>
        /// True for socket-level unreachable-server errors and for a CmException whose key message
        /// reports a repository not found; every other exception gives false.
        /// </summary>
        static bool IsUnavailableRepository(Exception ex)
        {
            if (CmSocketError.IsUnreachableServerError(ex))
                return true;

            if (!(ex is CmException))
                return false;

            return ((CmException)ex).KeyMessage == "REP_NOT_FOUND";
        }

        static System.Guid[] GetRevisionGuids(
            RepositoryInfo repInfo,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            List<long> revIdToDonwloads = GetRevIdToDonwloads(
                missingFiles);

            if (revIdToDonwloads.Count == 0)
                return null;

            try
            {
                // The ids belong to the current repository, so they are sent to its own server,
                // not to the source.
                return CmConnection.Get().GetItemHandler(repInfo.Server).GetObjectGuids(
                    repInfo.Id, new Codice.CM.Common.Serialization.LongArray(revIdToDonwloads.ToArray()));
            }
            catch (Exception ex)
            {
                if (bStopOnException)
                    throw;

                SetAllAsFailedWithCommonError(
                    missingFiles, filesWithoutAvailableData, ex.Message);
                return null;
            }
        }

        static List<long> GetSourceIdsFromGuids(
            RepositoryInfo sourceRepInfo,
            System.Guid[] guids,
            DownloadMissingFilesDataSource source,
            List<DownloadFileInfo> filesWithoutAvailableData,
            bool bStopOnException)
        {
            try
            {
                // The guids go to the source repository's server, which answers with its own ids
                // for the same objects, read back one per file by index.
                return CmConnection.Get().GetReplicationHandler(sourceRepInfo.Server).
                    GetObjectIdsFromGuids(
                        sourceRepInfo.Id,
                        new List<System.Guid>(guids));
            }
            catch (Exception ex)
            {
                if (CmSocketError.IsUnreachableServerError(ex))
                {
                    SetAllAsFailedWithSourceNotAvailable(
                        source.RepSpec, source.Files, filesWithoutAvailableData);
                    return null;
                }

                // A source server lacking the guid-to-id method fails the files with a dedicated
                // message instead of throwing, whatever bStopOnException says.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    SetAllAsFailedWithErrorMessageFormat(
                        source.RepSpec.Name,
                        source.RepSpec.Server,
                        source.Files,
                        filesWithoutAvailableData,
                        DownloadMissingFileErrorMessageBuilder.
                            GetReplicationSourceGuidsResolutionNotSupportedErrorMessageFormat());
                    return null;
                }

                if (bStopOnException)
                    throw;

                SetAllAsFailedWithCommonError(
                    source.Files, filesWithoutAvailableData, ex.Message);
                return null;
            }
        }

        static void UpdateDownloadRevisionIdWithSourceRevId(
            DownloadMissingFilesDataSource source,
            List<long> sourceRevIds,
            List<DownloadFileInfo> filesWithoutAvailableData)
        {
            // Walking backwards keeps the indexes aligned. Removing Files[i] does not move
            // Files[0..i-1], so sourceRevIds[i] still matches Files[i].
            for (int i = source.Files.Count - 1; i >= 0; i--)
            {
                long sourceRevId = sourceRevIds[i];
                DownloadFileInfo fileInfo = source.Files[i];
                // -1 marks a guid the source does not hold. For example, ids [15, -1, 40] retarget
                // the first and third files to 15 and 40 and fail the second with the not-found
                // message for the source.
                if (sourceRevId != -1)
                {
                    fileInfo.RevIdToDownload = sourceRevId;
                    continue;
                }

                fileInfo.error = DownloadMissingFileErrorMessageBuilder.GetNotFoundOnSourceError(
                    source.RepSpec.Name, source.RepSpec.Server,
                    fileInfo.RevInfo, fileInfo.outputfile);
                filesWithoutAvailableData.Add(fileInfo);
                source.Files.RemoveAt(i);
            }
        }

        static void SetAllAsFailedWithSourceNotAvailable(
            RepositorySpec sourceRepSpec,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData)
        {
            SetAllAsFailedWithErrorMessageFormat(
                sourceRepSpec.Name, sourceRepSpec.Server,
                missingFiles, filesWithoutAvailableData,
                DownloadMissingFileErrorMessageBuilder.GetReplicationSourceNotAvailableErrorMessageFormat());
        }

        /// <summary>
        /// Each entry gets its own message built from the shared format, with the source's name and
        /// server.
        /// </summary>
        static void SetAllAsFailedWithErrorMessageFormat(
            string repName,
            string server,
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData,
            string errorMessageFormat)
        {
            foreach (DownloadFileInfo fileInfo in missingFiles)
            {
                fileInfo.error = DownloadMissingFileErrorMessageBuilder.GetError(
                    repName, server, fileInfo.RevInfo, fileInfo.outputfile, errorMessageFormat);

                filesWithoutAvailableData.Add(fileInfo);
            }

            // Clearing the list is what lets FilterSourcesWithoutFiles drop a source whose files
            // all failed, and what lets CalculateMissingInfo stop early.
            missingFiles.Clear();
        }

        static void SetAllAsFailedWithCommonError(
            List<DownloadFileInfo> missingFiles,
            List<DownloadFileInfo> filesWithoutAvailableData, string errorMessage)
        {
            foreach (DownloadFileInfo fileInfo in missingFiles)
            {
                // Every entry shares the raw exception message, without path or revision details.
                fileInfo.error = errorMessage;
                filesWithoutAvailableData.Add(fileInfo);
            }

            missingFiles.Clear();
        }

        static void FilterSourcesWithoutFiles(List<DownloadMissingFilesDataSource> sources)
        {
            for (int i = sources.Count - 1; i >= 0; i--)
            {
                if (sources[i].Files.Count > 0)
                    continue;

                sources.RemoveAt(i);
            }
        }

        /// <summary>
        /// Keeps the input order and size, so index i of the result matches missingFiles[i].
        /// </summary>
        static List<long> GetRevIdToDonwloads(List<DownloadFileInfo> missingFiles)
        {
            List<long> result = new List<long>(missingFiles.Count);
            foreach (DownloadFileInfo report in missingFiles)
                result.Add(report.RevIdToDownload);

            return result;
        }

        /// <summary>
        /// MissingFilesSources is replaced once the source lookup runs, so its initial empty list
        /// survives only when that lookup is skipped.
        /// </summary>
        internal class Result
        {
            internal List<DownloadMissingFilesDataSource> MissingFilesSources =
                new List<DownloadMissingFilesDataSource>();
            internal List<DownloadFileInfo> MissingFilesWithoutAvailableData =
                new List<DownloadFileInfo>();
        }

        class RepositorySourceEqualityComparer : IEqualityComparer<ReplicationSourceInfo>
        {
            /// <summary>
            /// Repository names compare case-sensitively, while servers compare ignoring case.
            /// </summary>
            bool IEqualityComparer<ReplicationSourceInfo>.Equals(ReplicationSourceInfo x, ReplicationSourceInfo y)
            {
                if (object.ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                if (x.RepositoryName != y.RepositoryName) return false;
                return x.Server.Equals(y.Server, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Hashing only the name keeps items the comparer calls equal on the same hash, since
            /// equal items always share the name; null gets -1.
            /// </summary>
            int IEqualityComparer<ReplicationSourceInfo>.GetHashCode(ReplicationSourceInfo obj)
            {
                if (obj == null || obj.RepositoryName == null)
                    return -1;

                return obj.RepositoryName.GetHashCode();
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("FileDownloader");
    }
}
