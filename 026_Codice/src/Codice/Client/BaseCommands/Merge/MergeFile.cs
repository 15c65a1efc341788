/*
 * Resolves one file conflict and yields the path of the resolved content. TryMergeFile keeps the
 * source or destination revision when asked. Otherwise it picks the merge tool for the file type
 * and runs it once per entry of a RevisionsToMerge stack, stopping at the first failure. Each run
 * asks ContributorFileDownloader for the base, source and destination files, flushes its pending
 * downloads, fills MergeVariables and tries the tool's commands in order, while a temp file
 * collects merge info for TrackMergeEvent. RevisionsToMerge turns a FileConflict and its chain of
 * Composed conflicts into that stack, with the innermost conflict on top.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    public static class MergeFile
    {
        /// <summary>
        /// Returns true when a result file was produced, and resultFile is then the path to apply.
        /// KeepDestination and KeepSource skip the merge tool entirely. Any other contributor type
        /// goes through MergeContributors, which returns false with an empty resultFile when no
        /// tool is configured.
        /// </summary>
        internal static bool TryMergeFile(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            string fileResolutionType,
            MergeContributorType fileContributorType,
            MergeResolutionOptions resolutionOptions,
            bool bIsInteractiveFileConflictsResolutionDisabled,
            ContributorFileDownloader contributorDownloader,
            IToolLauncher xMergeLauncher,
            out string resultFile)
        {
            if (MergeContributorType.KeepDestination.Equals(fileContributorType))
            {
                return KeepDestination(
                    repSpec, revsToMerge, filePath, contributorDownloader, out resultFile);
            }

            if (MergeContributorType.KeepSource.Equals(fileContributorType))
            {
                return KeepSource(
                    repSpec, revsToMerge, filePath, contributorDownloader, out resultFile);
            }

            return MergeContributors(
                repSpec,
                revsToMerge,
                filePath,
                fileResolutionType,
                resolutionOptions,
                bIsInteractiveFileConflictsResolutionDisabled,
                contributorDownloader,
                xMergeLauncher,
                out resultFile);
        }

        static bool KeepSource(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            ContributorFileDownloader contributorDownloader,
            out string resultFile)
        {
            bool result = KeepContributor(
                repSpec,
                revsToMerge.SrcRevInfo,
                filePath,
                contributorDownloader,
                "source",
                out resultFile);

            mLog.InfoFormat("Keep source for item '{0}' ({1})", revsToMerge.Path, revsToMerge.ItemId);
            return result;
        }

        static bool KeepDestination(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            ContributorFileDownloader contributorDownloader,
            out string resultFile)
        {
            bool result = KeepContributor(
                repSpec,
                revsToMerge.DstRevInfo,
                filePath,
                contributorDownloader,
                "destination",
                out resultFile);

            mLog.InfoFormat("Keep destination for item '{0}' ({1})", revsToMerge.Path, revsToMerge.ItemId);
            return result;
        }

        /// <summary>
        /// Used by both keep options. The contributor's file path is requested first, then
        /// DownloadPendingFiles runs so the file is fetched before the path is handed back. It
        /// always returns true, and the resolution label only feeds event tracking.
        /// </summary>
        static bool KeepContributor(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string filePath,
            ContributorFileDownloader contributorDownloader,
            string resolution,
            out string resultFile)
        {
            resultFile = contributorDownloader.GetContributorFile(revInfo);
            contributorDownloader.DownloadPendingFiles();

            TrackMergeEvent.FileConflictKeepContributorResolution(
                repSpec, filePath, revInfo.Type, resolution);

            return true;
        }

        /// <summary>
        /// Runs the merge tool over every entry of revsToMerge.MergesStack in pop order. For a
        /// conflict A whose Composed chain is B then C, the stack holds A, B, C from bottom to top.
        /// So C is merged first and A last, and resultFile ends as the result path of the entry
        /// built from A. A stack from Create holds only that instance, so there is a single run.
        /// </summary>
        static bool MergeContributors(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            string fileResolutionType,
            MergeResolutionOptions resolutionOptions,
            bool bIsInteractiveFileConflictsResolutionDisabled,
            ContributorFileDownloader contributorDownloader,
            IToolLauncher xMergeLauncher,
            out string resultFile)
        {
            MergeToolData mergeToolData = MergeToolConfiguration.GetMergeTool(
                    revsToMerge.FileType, filePath);

            resultFile = string.Empty;

            // No tool is configured for this file type and path, so the conflict stays unresolved
            // and resultFile remains empty.
            if (mergeToolData == null)
            {
                return false;
            }

            // With interactive resolution disabled, a tool that passes this configuration check is
            // swapped for its silenced copy. Other tools are used as configured.
            if (bIsInteractiveFileConflictsResolutionDisabled
                && MergeToolConfiguration.IsPlasticMergeToolConfigured(mergeToolData))
            {
                mLog.Info("Getting the silenced version of the MergeTool");

                mergeToolData = MergeToolConfiguration
                    .GetSilencedMergeToolDataCopy(mergeToolData);
            }

            Stack<RevisionsToMerge> mergesStack = revsToMerge.MergesStack;

            RevisionsToMerge item = revsToMerge;
            // A null entry ends the loop just as an empty stack does. If the loop never runs, the
            // method returns true with resultFile still empty.
            while (mergesStack.Count > 0
                && (item = mergesStack.Pop()) != null)
            {
                bool bMergeResult;
                resultFile = MergeTool(
                    repSpec,
                    item,
                    filePath,
                    fileResolutionType,
                    resolutionOptions,
                    mergeToolData,
                    contributorDownloader,
                    xMergeLauncher,
                    out bMergeResult);

                // The first failed step aborts the chain and leaves resultFile at that step's
                // result path. Later entries are not merged.
                if (!bMergeResult)
                    return false;
            }

            return true;
        }

        static bool CurrentProcessIsPlasticXOrGluonX()
        {
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            if (processName.Contains("plasticx"))
                return true;

            return processName.Contains("gluonx");
        }

        /// <summary>
        /// All three contributor paths are requested before a single DownloadPendingFiles call, so
        /// the pending downloads are flushed together and the files are in place when the tool
        /// starts. The returned path is revsToMerge.ResultFile whether or not the tool succeeded;
        /// bMergeResult tells which.
        /// </summary>
        static string MergeTool(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            string fileResolutionType,
            MergeResolutionOptions resolutionOptions,
            MergeToolData mergeToolData,
            ContributorFileDownloader contributorDownloader,
            IToolLauncher xMergeLauncher,
            out bool bMergeResult)
        {
            string ancestorFile = contributorDownloader.GetContributorFile(
                revsToMerge.BaseRevInfo);
            string srcFile = contributorDownloader.GetContributorFile(
                revsToMerge.SrcRevInfo);
            string dstFile = contributorDownloader.GetContributorFile(
                revsToMerge.DstRevInfo);

            contributorDownloader.DownloadPendingFiles();

            bMergeResult = RunMergeTool(
                repSpec, revsToMerge, filePath, fileResolutionType,
                resolutionOptions, mergeToolData, xMergeLauncher,
                ancestorFile, srcFile, dstFile, revsToMerge.ResultFile);

            return revsToMerge.ResultFile;
        }

        /// <summary>
        /// Builds the variable set the tool command is expanded with, then runs it. Two temp files
        /// are involved. The extra info file is written only when SymbolicInfo carries extra info.
        /// The event tracking file is created up front so the tool command can write merge info
        /// into it. Both are removed in the finally block, even when the tool throws.
        /// </summary>
        static bool RunMergeTool(
            RepositorySpec repSpec,
            RevisionsToMerge revsToMerge,
            string filePath,
            string fileResolutionType,
            MergeResolutionOptions resolutionOptions,
            MergeToolData mergeToolData,
            IToolLauncher xMergeLauncher,
            string ancestorFile,
            string srcFile,
            string dstFile,
            string resultFile)
        {
            string extraInfoFile = null;
            string eventTrackingMergeInfoFile = System.IO.Path.GetTempFileName();

            try
            {
                extraInfoFile = WriteExtraInfo(revsToMerge.SymbolicInfo.ExtraInfo);

                MergeVariables mergeVariables = new MergeVariables();
                mergeVariables.AddPair(MergeVariables.BASE, ancestorFile);
                mergeVariables.AddPair(MergeVariables.SOURCE, srcFile);
                mergeVariables.AddPair(MergeVariables.DESTINATION, dstFile);
                mergeVariables.AddPair(MergeVariables.OUTPUT, resultFile);
                mergeVariables.AddPair(MergeVariables.BASESYMBOLIC, revsToMerge.SymbolicInfo.BaseSymbolicName);
                mergeVariables.AddPair(MergeVariables.BASEHASH, GetValidHash(revsToMerge.BaseRevInfo, ancestorFile));
                mergeVariables.AddPair(MergeVariables.SOURCESYMBOLIC, revsToMerge.SymbolicInfo.SourceSymbolicName);
                mergeVariables.AddPair(MergeVariables.SOURCEHASH, GetValidHash(revsToMerge.SrcRevInfo, srcFile));
                mergeVariables.AddPair(MergeVariables.DESTINATIONSYMBOLIC, revsToMerge.SymbolicInfo.DestinationSymbolicName);
                mergeVariables.AddPair(MergeVariables.DESTINATIONHASH, GetValidHash(revsToMerge.DstRevInfo, dstFile));
                mergeVariables.AddPair(MergeVariables.PROGRESS, revsToMerge.NumericProgress);
                // The file type handed to the tool is always text, regardless of
                // revsToMerge.FileType.
                mergeVariables.AddPair(MergeVariables.FILETYPE, "text");
                mergeVariables.AddPair(MergeVariables.COMPARATIONMETHOD, resolutionOptions.ComparisonMethod);
                mergeVariables.AddPair(MergeVariables.EXTRAINFOFILE, extraInfoFile);

                // Null or empty encodings become the literal NONE, so the tool always receives a
                // value for both encoding variables.
                string defaultEncoding = string.IsNullOrEmpty(resolutionOptions.DefaultEncoding)
                    ? "NONE" : resolutionOptions.DefaultEncoding;
                string resultEncoding = string.IsNullOrEmpty(resolutionOptions.ResultEncoding)
                    ? "NONE" : resolutionOptions.ResultEncoding;

                mergeVariables.AddPair(MergeVariables.DEFAULTENCODING, defaultEncoding);
                mergeVariables.AddPair(MergeVariables.RESULTENCODING, resultEncoding);
                mergeVariables.AddPair(MergeVariables.MERGETYPE, fileResolutionType);

                bool bExecuteResult = ExecuteMerge(
                    mergeToolData, xMergeLauncher, mergeVariables, resultFile,
                    eventTrackingMergeInfoFile);

                // Merge event tracking reads the info file only after a successful run, so a
                // failed run is not reported here.
                if (bExecuteResult)
                {
                    TrackMergeEvent.FileConflictMergeContributorsResolution(
                        repSpec, filePath, revsToMerge.FileType, eventTrackingMergeInfoFile);
                }

                return bExecuteResult;
            }
            finally
            {
                DeleteExtraInfoFile(extraInfoFile);
                BaseServices.DeleteTmpFile(eventTrackingMergeInfoFile);
            }
        }

        /// <summary>
        /// Ignores a null or empty path, which is what WriteExtraInfo returns when there was
        /// nothing to write, and ignores a missing file. A delete failure is only logged, so it
        /// cannot replace the outcome of RunMergeTool from inside its finally block.
        /// </summary>
        static void DeleteExtraInfoFile(string file)
        {
            if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
                return;

            try
            {
                System.IO.File.Delete(file);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Unable to delete extra info file {0}: {1}", file, ex.Message);
            }
        }

        /// <summary>
        /// Writes the extra info into a new temp file and returns its path. With no extra info it
        /// returns an empty string and creates no file. The caller is responsible for deleting the
        /// file.
        /// </summary>
        static string WriteExtraInfo(string extraInfo)
        {
            if (string.IsNullOrEmpty(extraInfo))
                return string.Empty;

            string result = System.IO.Path.GetTempFileName();
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(result))
            {
                writer.Write(extraInfo);
            }
            return result;
        }

        static string GetValidHash(RevisionInfo revInfo, string file)
        {
            //CalcHashCode is really slow, so it is only used for checked-out or
            //not yet stored revisions; otherwise the revision hash is used.
            if (revInfo.CheckedOut || revInfo.Id < 0)
            {
                return BaseServices.CalcHashCode(file);
            }

            return revInfo.Hash;
        }

        /// <summary>
        /// Tries each command of the tool definition in order and returns true on the first run
        /// that reports success and leaves resultfile on disk. A run that reports success without
        /// writing the result falls through to the next command. If every command fails, or the
        /// list is empty, the result is false.
        /// </summary>
        static bool ExecuteMerge(
            ToolData tooldata,
            IToolLauncher xMergeLauncher,
            MergeVariables vars,
            string resultfile,
            string eventTrackingMergeInfoFile)
        {
            foreach (string originalCommand in tooldata.Tools)
            {
                // The rewritten command may carry the tracking-file argument, and the same
                // tracking file is reused for every command tried.
                string command = MergeInfoTrackingArg.TryAppendOnMergeTool(originalCommand, eventTrackingMergeInfoFile);

                bool execResult = false;
                try
                {
                    execResult = ExternalToolExec.ExecuteTool(
                        command,
                        tooldata.FileExtensions,
                        vars,
                        /* bUseTokensForEveryParameter */ true,
                        /* bIsMergeOperation */ true,
                        xMergeLauncher);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("ExecuteMerge failed: {0}", ex.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);

                    // An exception from any command stops the loop. It is logged and rethrown as
                    // CmClientException naming the configured command, so later commands are not
                    // tried.
                    throw new CmClientException("MERGETOOLS_UNCORRECT_DEFINED", originalCommand);
                }

                if ((System.IO.File.Exists(resultfile)) && (execResult))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Describes one three-way merge of a file: the base, source and destination revisions, the
        /// path where the tool writes its output, and the labels and progress text shown by the
        /// tool. MergesStack holds the ordered merges needed to resolve the conflict.
        /// </summary>
        internal class RevisionsToMerge
        {
            /// <summary>
            /// The symbolic info helper is primed with every virtual changeset of the Composed
            /// chain before any entry is built, because ObtainSymbolicInfo runs while each entry is
            /// built. The stack of result does not contain result itself. Its bottom holds a
            /// separately built entry for the same conflict.
            /// </summary>
            internal static RevisionsToMerge FromFileConflict(
                FileConflict conflict,
                string filePath,
                EnumRevisionType fileType,
                ContributorsMapping contributorsMapping,
                ContributorFileDownloader contributorDownloader,
                SymbolicInfoHelper symbolicInfoHelper,
                MergeProgressEventArgs mergeProgressEventArgs)
            {
                ProcessVirtualChangesetsForSymbolicInfoHelper(conflict, symbolicInfoHelper);

                RevisionsToMerge result = CreateFromFileConflict(conflict, filePath, fileType,
                    contributorsMapping, contributorDownloader, symbolicInfoHelper, mergeProgressEventArgs);

                result.MergesStack = GetFileMerges(conflict, filePath, fileType,
                    contributorsMapping, contributorDownloader, symbolicInfoHelper, mergeProgressEventArgs);

                return result;
            }

            /// <summary>
            /// Builds a single merge from explicit revisions. Its stack contains only itself, so
            /// MergeContributors runs the tool once. The result path is a fresh temp file, and the
            /// progress text never carries the recursive mark.
            /// </summary>
            internal static RevisionsToMerge Create(
                    RevisionInfo baseRevInfo,
                    RevisionInfo srcRevInfo,
                    RevisionInfo dstRevInfo,
                    object itemId,
                    string filePath,
                    EnumRevisionType fileType,
                    ContributorsMapping contributorsMapping,
                    ContributorFileDownloader contributorDownloader,
                    SymbolicInfoHelper symbolicInfoHelper,
                    MergeProgressEventArgs mergeProgressEventArgs)
            {
                RevisionsToMerge result = new RevisionsToMerge();
                result.DstRevInfo = dstRevInfo;
                result.SrcRevInfo = srcRevInfo;
                result.BaseRevInfo = baseRevInfo;
                result.ItemId = itemId;
                result.Path = filePath;
                result.ResultFile = contributorDownloader.GetTmpFile();
                result.FileType = fileType;
                result.SymbolicInfo = symbolicInfoHelper.ObtainSymbolicInfoForNonRecursiveMerge(
                    baseRevInfo,
                    srcRevInfo,
                    dstRevInfo,
                    filePath,
                    contributorsMapping);
                result.NumericProgress = GetNumericProgress(false, mergeProgressEventArgs);
                result.MergesStack = new Stack<RevisionsToMerge>();
                result.MergesStack.Push(result);
                return result;
            }

            internal RevisionInfo BaseRevInfo;
            internal RevisionInfo SrcRevInfo;
            internal RevisionInfo DstRevInfo;
            internal object ItemId;
            internal string Path;
            internal string ResultFile;
            internal SymbolicInfo SymbolicInfo;
            internal string NumericProgress;
            internal EnumRevisionType FileType;
            internal Stack<RevisionsToMerge> MergesStack;

            static RevisionsToMerge CreateFromFileConflict(
                FileConflict conflict,
                string filePath,
                EnumRevisionType fileType,
                ContributorsMapping contributorsMapping,
                ContributorFileDownloader contributorDownloader,
                SymbolicInfoHelper symbolicInfoHelper,
                MergeProgressEventArgs mergeProgressEventArgs)
            {
                // The result path comes from GetResultFile for this conflict. The recursive mark
                // in the progress text is added when SymbolicInfoHelper.IsRecursiveMerge reports a
                // recursive merge.
                return new RevisionsToMerge
                {
                    DstRevInfo = conflict.Dst.RevInfo,
                    SrcRevInfo = conflict.Src.RevInfo,
                    BaseRevInfo = conflict.Base,
                    ItemId = conflict.DstDiff.ItemId,
                    Path = conflict.DstDiff.Path,
                    ResultFile = contributorDownloader.GetResultFile(conflict),
                    FileType = fileType,
                    SymbolicInfo = symbolicInfoHelper.ObtainSymbolicInfo(
                        conflict, filePath, contributorsMapping),
                    NumericProgress = GetNumericProgress(
                        SymbolicInfoHelper.IsRecursiveMerge(conflict),
                        mergeProgressEventArgs)
                };
            }

            /// <summary>
            /// Walks the Composed chain and pushes one entry per conflict, so the outermost
            /// conflict ends at the bottom and the innermost on top. For example, A then B then C
            /// is popped as C, B, A. A null conflict yields an empty stack.
            /// </summary>
            static Stack<RevisionsToMerge> GetFileMerges(
                FileConflict fileConflict,
                string filePath,
                EnumRevisionType fileType,
                ContributorsMapping contributorsMapping,
                ContributorFileDownloader contributorDownloader,
                SymbolicInfoHelper symbolicInfoHelper,
                MergeProgressEventArgs mergeProgressEventArgs)
            {
                Stack<RevisionsToMerge> result = new Stack<RevisionsToMerge>();
                while (fileConflict != null)
                {
                    result.Push(CreateFromFileConflict(
                        fileConflict, filePath, fileType, contributorsMapping,
                        contributorDownloader, symbolicInfoHelper, mergeProgressEventArgs));
                    fileConflict = fileConflict.Composed;
                }
                return result;
            }

            /// <summary>
            /// A stack reverses the chain, so virtual changesets are processed from the innermost
            /// Composed conflict outwards, the same order in which the merges later run.
            /// </summary>
            static void ProcessVirtualChangesetsForSymbolicInfoHelper(
                FileConflict conflict, SymbolicInfoHelper symbolicInfoHelper)
            {
                Stack<FileConflict> virtualNodes = new Stack<FileConflict>();
                FileConflict virtualNode = conflict;
                while(virtualNode != null)
                {
                    virtualNodes.Push(virtualNode);
                    virtualNode = virtualNode.Composed;
                }
                while (virtualNodes.Count > 0)
                    symbolicInfoHelper.ProcessVirtualChangeset(virtualNodes.Pop());
            }

            /// <summary>
            /// Fills the localized progress format with e.Current and e.Total. For a recursive
            /// merge, the localized recursive label is appended in parentheses right after that
            /// text, with no separating space.
            /// </summary>
            static string GetNumericProgress(
                bool bIsRecursive, MergeProgressEventArgs e)
            {
                string numericProgress = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeProgressString),
                        e.Current,
                        e.Total);

                if (bIsRecursive)
                    numericProgress += string.Format(
                        "({0})",
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.MergeProgressRecursive));

                return numericProgress;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
