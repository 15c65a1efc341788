/*
 * Runs a workspace status query and returns the detected changes together with timing figures.
 * Each GetChanges overload builds a searcher from the requested option flags: a disk-scanning
 * searcher when any local-change option is set, a tree-only searcher when only controlled options
 * are set, or none. The overloads run it over the whole workspace, one path or a list of paths,
 * and then send the files whose content was unchanged but whose timestamp differed to the
 * operations handler. The disk searcher reads the file system through a journal-based reader when
 * one is registered and usable, and otherwise through a cached watcher reader. Dynamic workspaces
 * not backed by ProjFS skip searching and exchange an options file and a status file in the
 * workspace configuration.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.FsReader;
using Codice.Client.Commands.Merge;

using Codice.Client.Commands.WkTree;
using Codice.Client.Common.FsNodeReaders.ChangeTrackerService;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.BaseCommands.Config;

using System.Linq;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceStatusCmdImpl : CmdImpl
    {
        public WorkspaceStatusCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        /// <summary>
        /// True if any option that needs the disk to be read is requested. Together with
        /// NeedProcessControlledChanges this decides which searcher BuildChangesSearcher creates.
        /// For example, FindChanged|FindAdded returns true on the first check.
        /// </summary>
        internal static bool NeedProcessLocalChanges(WorkspaceStatusOptions options)
        {
            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindChanged))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindLocallyDeleted))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.CalculateLocalMoves))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindPrivates))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.ShowIgnored))
                return true;

            return false;
        }

        /// <summary>
        /// Asks the cached tree handler for the workspace status list; bSelector is passed through
        /// unchanged.
        /// </summary>
        public IList GetStatus(WorkspaceInfo wkInfo, bool bSelector)
        {
            return GetTreeHandler().GetWorkspaceStatus(wkInfo, bSelector);
        }

        /// <summary>
        /// Whole-workspace variant. A null searcher, meaning no recognised option was set, yields
        /// an empty list with zero times rather than null, so callers can iterate the result
        /// unconditionally.
        /// </summary>
        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions)
        {
            // Dynamic workspaces are answered from files unless they use ProjFS, in which case the
            // normal searchers below are used.
            if (IsDynamicWorkspace.Check(wkInfo) &&
               !IsDynamicWorkspace.CheckProjFs(wkInfo))
                return GetChangesForDynamicWorkspace(wkInfo, options);

            SearchChanges.ISearchChanges searcher = BuildChangesSearcher(wkInfo, options, matchingOptions);

            WorkspaceStatusResult result = new WorkspaceStatusResult();

            if (searcher == null)
            {
                result.Changes = new List<ChangeInfo>(0);
                result.ExecutionTimes = WorkspaceStatusTimes.Zero;
                return result;
            }

            WorkspaceStatusTimes times = new WorkspaceStatusTimes();

            List<FileWithContentUnchangedAndTimestampModified> timestampAdjusts;

            List<ChangeInfo> changes = searcher.Search(ref times, out timestampAdjusts);

            mLog.DebugFormat("Search changes time - Total: {0} ms. Disk: {1} ms. " +
                                "Network: {2} ms. Overhead: {3} ms.",
                                times.Total, times.Disk, times.Network, times.Overhead);

            // Runs after the search so that the timestamps collected during it are saved; a null
            // or empty list is skipped.
            AdjustTimestampsIfNeeded(wkInfo, timestampAdjusts);

            result.Changes = changes;
            result.ExecutionTimes = times;
            return result;
        }

        /// <summary>
        /// Single-path variant. The path is normalised by GetFixedPath, taking the symlink option
        /// into account, and the search is limited to it at the given depth.
        /// </summary>
        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            string path,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions,
            SearchChanges.RecursionDepth depth)
        {
            SearchChanges.ISearchChanges searcher = BuildChangesSearcher(wkInfo, options, matchingOptions);

            WorkspaceStatusResult result = new WorkspaceStatusResult();

            if (searcher == null)
            {
                result.Changes = new List<ChangeInfo>(0);
                result.ExecutionTimes = WorkspaceStatusTimes.Zero;
                return result;
            }

            WorkspaceStatusTimes times = new WorkspaceStatusTimes();

            List<FileWithContentUnchangedAndTimestampModified> timestampAdjusts;

            List<ChangeInfo> changes = searcher.SearchOnPath(
                SearchChanges.GetFixedPath(path,
                    IsOptionEnabled(options, WorkspaceStatusOptions.ProcessSymlinks)),
                    depth,
                    ref times,
                    out timestampAdjusts);

            mLog.DebugFormat("Search changes time - Total: {0} ms. Disk: {1} ms. " +
                    "Network: {2} ms. Overhead: {3} ms.",
                    times.Total, times.Disk, times.Network, times.Overhead);

            AdjustTimestampsIfNeeded(wkInfo, timestampAdjusts);

            result.Changes = changes;
            result.ExecutionTimes = times;
            return result;
        }

        /// <summary>
        /// Multi-path variant in which SearchOnPaths applies the searcher to the given paths. Only
        /// the wall-clock time of the whole call is logged, while the times filled by the search
        /// are still returned.
        /// </summary>
        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions,
            SearchChanges.RecursionDepth depth)
        {
            SearchChanges.ISearchChanges searcher = BuildChangesSearcher(wkInfo, options, matchingOptions);

            WorkspaceStatusResult result = new WorkspaceStatusResult();

            if (searcher == null)
            {
                result.Changes = new List<ChangeInfo>(0);
                result.ExecutionTimes = WorkspaceStatusTimes.Zero;
                return result;
            }

            WorkspaceStatusTimes times = new WorkspaceStatusTimes();

            int t1 = Environment.TickCount;

            List<FileWithContentUnchangedAndTimestampModified> timestampAdjusts;

            List<ChangeInfo> changes = SearchChanges.SearchOnPaths.Search(
                searcher,
                paths,
                IsOptionEnabled(options, WorkspaceStatusOptions.ProcessSymlinks),
                depth,
                ref times,
                out timestampAdjusts);

            mLog.DebugFormat("Search changes in paths: {0} ms", Environment.TickCount - t1);

            AdjustTimestampsIfNeeded(wkInfo, timestampAdjusts);

            result.Changes = changes;
            result.ExecutionTimes = times;
            return result;
        }

        /// <summary>
        /// Builds a match searcher for one path with the workspace's cloak, ignore and
        /// hidden-changes filters. Unlike BuildChangesSearcher, it passes the cloak filter even
        /// when it has no rules, and the measured times are discarded.
        /// </summary>
        public List<ChangeInfo> GetChangeMatches(
            WorkspaceInfo wkInfo,
            string path,
            MovedMatchingOptions matchingOptions)
        {
            CmAssert.AssertIsNotNull(wkInfo);

            // One filter instance is shared by the searcher and the file-system reader, so both
            // apply the same ignore rules.
            WkIgnoredFilesFilter ignoredFilter = WkIgnoredFilesFilter.CreateForWorkspace(
                GlobalConfig.Instance, wkInfo.ClientPath, true);

            ChangeMatchesSearcher searcher = new ChangeMatchesSearcher(
                GlobalConfig.Instance,
                wkInfo,
                path,
                matchingOptions,
                GetTreeHandler(),
                WkCloakedFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true),
                ignoredFilter,
                WkHiddenChangesFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true),
                new ChangesContentDownloader(),
                GetFsReader(wkInfo, ignoredFilter));

            WorkspaceStatusTimes times = new WorkspaceStatusTimes();

            return searcher.Search(ref times);
        }

        internal ChangesMergesSearcher GetChangesMergesSeacher(
            IChangedItemsMergesFinder finder)
        {
            return new ChangesMergesSearcher(finder);
        }

        /// <summary>
        /// Fetches all pending merge links of the workspace from the operations handler, keyed by
        /// mount point.
        /// </summary>
        internal IDictionary<Codice.Client.Commands.MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(
            WorkspaceInfo wkInfo)
        {
            IOperationsHandler operationsHandler = CmConnection.Get().GetOperationsHandler();
            return operationsHandler.GetAllPendingMergeLinks(wkInfo);
        }

        /// <summary>
        /// Returns null when neither local nor controlled options are requested; the GetChanges
        /// overloads treat that as an empty result.
        /// </summary>
        SearchChanges.ISearchChanges BuildChangesSearcher(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions)
        {
            CmAssert.AssertIsNotNull(wkInfo);

            ICloakedFilter cloakFilter = WkCloakedFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true);

            // A cloak filter without rules for the workspace root is dropped, so searchers receive
            // null instead.
            if (!cloakFilter.AreRulesDefinedForPath(wkInfo.ClientPath))
                cloakFilter = null;

            // Local options take priority: any of them selects the disk searcher, which receives
            // the full option set.
            if (NeedProcessLocalChanges(options))
            {
                IHiddenChangesFilter hiddenFilter = WkHiddenChangesFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true);

                WkIgnoredFilesFilter ignoredFilter = WkIgnoredFilesFilter.CreateForWorkspace(GlobalConfig.Instance, wkInfo.ClientPath, true);

                IFsNodeReader wkStatusFsReader = GetFsReader(wkInfo, ignoredFilter);

                return new DiskChangesSearcher(
                    wkInfo,
                    options,
                    matchingOptions,
                    GetTreeHandler(),
                    cloakFilter,
                    ignoredFilter,
                    hiddenFilter,
                    new ChangesContentDownloader(),
                    wkStatusFsReader);
            }
            else if (!NeedProcessControlledChanges(options))
                return null;

            // Only controlled options remain, so this searcher works from the workspace tree
            // through the adapter and receives no file-system reader.
            return new ControlledChangesSearcher<WorkspaceTreeNode>(
                wkInfo,
                options,
                new AdaptWorkspaceTreeNode(wkInfo, GetTreeHandler()),
                cloakFilter,
                new FileTypeChecker(GlobalConfig.Instance, wkInfo, true));
        }

        /// <summary>
        /// Chooses how the disk is read. With no journal reader, or while a workspace transaction
        /// exists, the cached watcher reader is used. Otherwise the watcher reader is cleaned and
        /// the journal reader is refreshed under a workspace lock and a main transaction. Success
        /// commits and returns the journal-based reader; failure rolls back and unregisters the
        /// journal reader before falling back.
        /// </summary>
        IFsNodeReader GetFsReader(
            WorkspaceInfo wkInfo,
            WkIgnoredFilesFilter ignoredFilter)
        {
            int t1 = Environment.TickCount;

            BuildWorkspacekIsRelevantNewChange isRelevantNewChange =
                new BuildWorkspacekIsRelevantNewChange();

            WorkspaceChangeTracker journalChangesReader = 
                WorkspaceChangeTrackerCache.GetJournalReader(wkInfo);

            if (journalChangesReader == null)
            {
                return WorkspaceWatcherFsNodeReadersCache.Get().GetWorkspaceFsNodeReader(
                    wkInfo, isRelevantNewChange);
            }

            // The journal is not refreshed while a transaction exists; the watcher reader is used
            // instead.
            if (TransactionManager.Get().ExistsAnyWorkspaceTransaction(wkInfo))
            {
                mLog.InfoFormat(
                    "Journal reader for workspace '{0}' cannot be used because " +
                    "the workspace is inside a transaction.",
                    wkInfo.ClientPath);

                return WorkspaceWatcherFsNodeReadersCache.Get().GetWorkspaceFsNodeReader(
                    wkInfo, isRelevantNewChange);
            }

            // Dropped before the journal is tried; each fallback below asks the cache again.
            WorkspaceWatcherFsNodeReadersCache.Get().CleanWorkspaceFsNodeReader(wkInfo);

            WorkspaceMovedApplier workspaceAccess = new WorkspaceMovedApplier(wkInfo);

            try
            {
                // If locking or creating the transaction throws, the outer catch logs it and falls
                // back to the watcher reader without unregistering the journal reader.
                TransactionManager.Get().LockWorkspace(wkInfo, LockingOperationType.Status);
                try
                {
                    TransactionManager.Get().CreateMainWorkspaceTransaction(
                        wkInfo, LockingOperationType.Status);

                    try
                    {
                        IFsNodeReader fsNodeReader = journalChangesReader.GetFsNodeReader(
                            workspaceAccess);

                        // Committed before returning; the finally block still unlocks the
                        // workspace and logs the elapsed time.
                        TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);

                        return fsNodeReader;
                    }
                    catch (Exception ex)
                    {
                        TransactionManager.Get().RollbackMainWorkspaceTransaction(wkInfo);

                        mLog.InfoFormat(
                            "Journal reader for workspace '{0}' cannot be updated and will be disabled." +
                            "{1}Error: {2}{1}{3}",
                            wkInfo.ClientPath,
                            Environment.NewLine,
                            ex.Message,
                            ex.StackTrace);

                        // After this, the next GetFsReader call finds no journal reader and goes
                        // straight to the watcher reader.
                        WorkspaceChangeTrackerCache.RemoveJournalReader(wkInfo);
                    }
                }
                finally
                {
                    TransactionManager.Get().UnlockWorkspace(wkInfo);
                    mLog.DebugFormat("Journal reader for workspace '{0}' updated in {1} ms",
                        wkInfo.ClientPath, Environment.TickCount - t1);
                }

                // Reached only when refreshing the journal reader failed inside the transaction.
                return WorkspaceWatcherFsNodeReadersCache.Get().GetWorkspaceFsNodeReader(
                    wkInfo, isRelevantNewChange);
            }
            catch (Exception ex)
            {
                mLog.InfoFormat(
                    "Journal reader for workspace '{0}' cannot be updated because " +
                    "the workspace is under edition.{1}Error: {2}{1}{3}",
                    wkInfo.ClientPath,
                    Environment.NewLine,
                    ex.Message,
                    ex.StackTrace);

                return WorkspaceWatcherFsNodeReadersCache.Get().GetWorkspaceFsNodeReader(
                    wkInfo, isRelevantNewChange);
            }
        }

        /// <summary>
        /// True if any option that can be answered from the workspace tree is requested; consulted
        /// only when NeedProcessLocalChanges is false.
        /// </summary>
        bool NeedProcessControlledChanges(WorkspaceStatusOptions options)
        {
            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindCheckouts))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindCopied))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindReplaced))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindDeleted))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindMoved))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.FindAdded))
                return true;

            if (IsOptionEnabled(options, WorkspaceStatusOptions.ShowUpToDate))
                return true;

            return false;
        }


        /// <summary>
        /// Fetched once from the connection and cached. Because mTreeHandler is public, a value
        /// assigned before the first call is used instead.
        /// </summary>
        IWorkspaceTreeHandler GetTreeHandler()
        {
            if (mTreeHandler != null)
                return mTreeHandler;

            mTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            return mTreeHandler;
        }


        /// <summary>
        /// Sends the files whose content matched but whose timestamp differed to the operations
        /// handler so the stored local timestamps are updated, then logs the time taken and the
        /// file count.
        /// </summary>
        void AdjustTimestampsIfNeeded(
            WorkspaceInfo wkInfo,
            List<FileWithContentUnchangedAndTimestampModified> fileTimestamps)
        {
            if (fileTimestamps == null || fileTimestamps.Count == 0)
                return;

            int t1 = Environment.TickCount;
            CmConnection.Get().GetOperationsHandler().UpdateLocalTimestamps(
                wkInfo,
                fileTimestamps);

            mLog.DebugFormat(
                "Local workspace timestamps updated in {0} ms ({1} files)",
                Environment.TickCount - t1, fileTimestamps.Count);
        }

        /// <summary>
        /// Writes the option flags as a 32-bit value to the params file and flushes them, then
        /// deserializes the change list from the status file.
        /// </summary>
        static WorkspaceStatusResult GetChangesForDynamicWorkspace(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options)
        {
            WorkspaceStatusResult result = new WorkspaceStatusResult();

            string wkStatusFile = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo,
                    "plastic.wkstatus");

            string statusParamFile = WorkspaceConfigFile.GetPlasticWkConfigFile(wkInfo,
                    "plastic.wkstatus.params");

            // The stream uses DeleteOnClose, so closing it, whether through the writer's disposal
            // or the finally block, removes the params file whatever happens while writing or
            // reading.
            FileStream stream = BuildStreamToStatusParamsFile(statusParamFile);
            try
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(stream))
                {
                    binaryWriter.Write((UInt32)options);
                    binaryWriter.Flush();

                    // Opened only after the options are flushed, while the params file still
                    // exists.
                    using (FileStream fileIn = new FileStream(wkStatusFile, FileMode.Open, FileAccess.Read))
                    {
                        result.Changes = DeserializeChanges.Deserialize(fileIn);
                    }
                }
            }
            finally
            {
                stream.Close();
            }

            return result;
        }

        /// <summary>
        /// CreateNew fails while the file already exists, which the final message treats as another
        /// status operation being in progress. Up to five attempts are made. Because the counter is
        /// raised before sleeping, the waits are 200, 300, 400 and 500 ms, 1.4 s in total. After
        /// the fifth failure the loop breaks and a general Exception is thrown.
        /// </summary>
        static FileStream BuildStreamToStatusParamsFile(string wkStatusParamsFile)
        {
            const int retryTimes = 5;

            int currentRetry = 1;

            while (true)
            {
                try
                {
                    return new FileStream(wkStatusParamsFile, FileMode.CreateNew,
                        FileAccess.Write, FileShare.None, 512, FileOptions.DeleteOnClose);
                }
                catch
                {
                    // Any exception is treated the same way: logged with the attempt number and
                    // retried.
                    mLog.InfoFormat("Error getting stream for file {0} (retry: {1}/{2})",
                        wkStatusParamsFile, currentRetry, retryTimes);

                    if (currentRetry == retryTimes)
                        break;

                    currentRetry++;
                    Thread.Sleep(currentRetry * 100);
                }
            }

            throw new Exception("The status operation cannot be completed. " +
                "plasticfs seems busy with other status operation, " +
                "please try it later.");
        }

        /// <summary>
        /// Requires every bit of option to be set. With options = FindChanged|FindAdded, FindAdded
        /// gives true and FindAdded|FindDeleted gives false.
        /// </summary>
        static bool IsOptionEnabled(WorkspaceStatusOptions options, WorkspaceStatusOptions option)
        {
            return (options & option) == option;
        }

        public IWorkspaceTreeHandler mTreeHandler;

        private static readonly ILog mLog = LogManager.GetLogger("WorkspaceStatus");
    }
}
