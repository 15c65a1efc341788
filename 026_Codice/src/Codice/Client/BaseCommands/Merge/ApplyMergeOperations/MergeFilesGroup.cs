/*
 * Resolves a group of file conflicts with a single run of an external merge tool. DoMerge picks
 * the tool from the first conflict, then fetches base and source contributors through a
 * ContributorFileDownloader held in mDownloader, which later supplies every contributor and result
 * path. It builds seven comma-joined argument lists with one entry per conflict, in the same
 * order. It tries each configured tool until one runs and produces every result file. It then
 * copies each changed result over its workspace path and exposes those conflicts through
 * ConflictsToCheckout. Temporary files are cleaned in a finally block. Branch names are cached in
 * a static dictionary shared by every instance.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

using Codice.LogWrapper;

using Codice.CM.Common.Tree.Partial;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal class MergeFilesGroup
    {
        internal MergeFilesGroup(
            Codice.Client.Commands.ICmdNotifier notifier,
            Codice.CM.Interfaces.IItemHandler itemHandler,
            Codice.CM.Common.RepositorySpec repSpec,
            IList<FileConflictWithPath> conflicts,
            string mergeResolutionType,
            string comparisonMethod,
            string encoding,
            Codice.Client.Commands.MergeContributorType contributor)
        {
            cmdNotifier = notifier;
            mItemHandler = itemHandler;
            mRepSpec = repSpec;
            mConflicts = conflicts;
            mMergeResolutionType = mergeResolutionType;
            mComparisonMethod = comparisonMethod;
            mEncoding = encoding;
            mContributor = contributor;
        }

        /// <summary>
        /// Filled only by SolveMerge, with the conflicts whose content changed; it stays empty if
        /// the tool fails or leaves every file identical.
        /// </summary>
        internal IEnumerable<FileConflictWithPath> ConflictsToCheckout
        {
            get { return mFilesToCheckout; }
        }


        /// <summary>
        /// True even if the file does not need merge tool resolution. Ex. Difference branch.
        /// </summary>
        internal bool DoMerge()
        {
            // The tool is chosen from the first conflict's source revision type and path, so every
            // file in the group shares one tool. If that conflict has no source, no tool is chosen.
            mMergeToolData = GetMergeTool(mConflicts[0]);
            // A null tool (first conflict has no source, or nothing is configured) returns false
            // before anything is downloaded.
            if (mMergeToolData == null)
            {
                return false;
            }

            if (mItemHandler == null)
            {
                string sError = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdErrorNotLocateItemhandler);

                cmdNotifier.NotifyRawError(sError, new object[] { "ERROR", sError });
                return false;
            }

            // mDownloader must be set before SolveMerge, because ParametrizeConflict reads
            // contributor and result paths from it.
            mDownloader = DownloadFiles(mConflicts);
            try
            {
                return SolveMerge(mConflicts);
            }
            finally
            {
                // Runs even when SolveMerge throws, such as on a misdefined tool or a failed copy.
                if (mDownloader != null)
                    mDownloader.CleanTmpFiles();
            }
        }

        /// <summary>
        /// Downloads all source contributors of the conflicts only once
        /// </summary>
        private ContributorFileDownloader DownloadFiles(IList<FileConflictWithPath> conflicts)
        {
            // The first conflict's extension is used for the temporary files of the whole group.
            string ext = Path.GetExtension(conflicts[0].Path);
            ContributorFileDownloader fileDownloader =
                new ContributorFileDownloader(mItemHandler, mRepSpec, ext);

            foreach (FileConflictWithPath conflict in conflicts)
            {
                // The destination is only registered by its workspace path; base and source are
                // requested, and DownloadPendingFiles is called once after the loop.
                if (conflict.Conflict.Dst != null)
                {
                    fileDownloader.AddWorkspaceFileContributor(conflict.Conflict.Dst.RevInfo, conflict.Path);
                }
                if (conflict.Conflict.Base != null)
                {
                    fileDownloader.GetContributorFile(conflict.Conflict.Base);
                }
                // A missing source is skipped here; ParametrizeConflictContributor later writes
                // "null" in its place.
                if (conflict.Conflict.Src == null)
                {
                    continue;
                }
                fileDownloader.GetContributorFile(conflict.Conflict.Src.RevInfo);
            }

            fileDownloader.DownloadPendingFiles();

            return fileDownloader;
        }

        /// <summary>
        /// Launches the MergeTool and appends the resulted Merge files
        /// </summary>
        private bool SolveMerge(IList<FileConflictWithPath> conflicts)
        {
            bool bMergeResult;
            string[] resultFiles = LaunchMergeTool(conflicts, out bMergeResult);

            // On failure no workspace file is touched and ConflictsToCheckout stays empty.
            if (!bMergeResult)
                return false;

            // resultFiles[i] belongs to conflicts[i], because LaunchMergeTool adds one result per
            // conflict in the same order.
            for (int i = 0; i < conflicts.Count; ++i)
            {
                FileConflictWithPath conflict = conflicts[i];

                // Cleared for every conflict, even unchanged ones, so that the copy can overwrite
                // a read-only workspace file.
                BaseServices.SetNonReadOnlyAttributes(conflict.Path);

                string conflictMD5 = BaseServices.CalcHashCode(conflict.Path);
                string resultMD5 = BaseServices.CalcHashCode(resultFiles[i]);
                // Equal hashes mean the tool kept the content, so there is no copy and no checkout
                // entry.
                if (conflictMD5 == resultMD5)
                    continue;

                CopyResult(resultFiles[i], conflict.Path);
                mFilesToCheckout.Add(conflict);
            }

            return true;
        }


        /// <summary>
        /// Searches for mergetools, Ex: xxdir, xxdiff, winmerge and launches it
        /// </summary>
        private string[] LaunchMergeTool(IList<FileConflictWithPath> conflicts, out bool bMergeResult)
        {
            // As we could run multiple files:
            //      xxdiff fileA.txt fileB.txt ...
            // we must append every file conflict (Base, Src and Dst) to its separated stringbuilder:
            //      xxdiff baseFileA.txt,baseFileB.txt src1.txt,scr2.txt  ..
            // separate the contributors with ","
            List<string> resultFiles = new List<string>(conflicts.Count);

            MergeToolArgumentsLists arguments = new MergeToolArgumentsLists();
            Codice.Client.Common.RevisionSpecResolver revSpecResolver =
                new Codice.Client.Common.RevisionSpecResolver();
            // The separator goes before every entry except the first. Example: conflicts A, B and
            // C give BaseFiles "baseA,baseB,baseC" and ResultFiles "resA,resB,resC".
            bool bFirstTime = true;
            foreach (FileConflictWithPath conflict in conflicts)
            {
                if (!bFirstTime)
                    ParametrizeSeparator(arguments, ITEM_SEPARATOR);

                string resultFile = ParametrizeConflict(conflict, arguments, revSpecResolver);

                resultFiles.Add(resultFile);
                bFirstTime = false;
            }

            string[] result = resultFiles.ToArray();
            bMergeResult = RunMergeTool(arguments, result);

            return result;
        }

        bool RunMergeTool(MergeToolArgumentsLists args, string[] resultFiles)
        {
            MergeVariables mv = new MergeVariables();
            mv.AddPair(MergeVariables.BASE, args.BaseFiles.ToString());
            mv.AddPair(MergeVariables.SOURCE, args.SrcFiles.ToString());
            mv.AddPair(MergeVariables.DESTINATION, args.DstFiles.ToString());
            mv.AddPair(MergeVariables.OUTPUT, args.ResultFiles.ToString());
            mv.AddPair(MergeVariables.BASESYMBOLIC, args.BaseSymbolics.ToString());
            mv.AddPair(MergeVariables.SOURCESYMBOLIC, args.SrcSymbolics.ToString());
            mv.AddPair(MergeVariables.DESTINATIONSYMBOLIC, args.DstSymbolics.ToString());

            // Every group is passed to the tool as the file type "text".
            mv.AddPair(MergeVariables.FILETYPE, "text");
            mv.AddPair(MergeVariables.COMPARATIONMETHOD, mComparisonMethod);

            // A null or empty encoding is sent as the literal "NONE".
            string sEncoding = string.IsNullOrEmpty(mEncoding) ? "NONE" : mEncoding;
            mv.AddPair(MergeVariables.DEFAULTENCODING, sEncoding);
            mv.AddPair(MergeVariables.MERGETYPE, mMergeResolutionType);

            return ExecuteMerge(mMergeToolData, mv, resultFiles);
        }

        private bool CopyResult(string src, string dst)
        {
            // When the tool already wrote its output to the workspace path, there is nothing to
            // copy.
            if (dst == src)
                return true;

            try
            {
                BaseServices.CopyFile(src, dst, true);
            }
            catch (System.Exception e)
            {
                mLog.ErrorFormat("Error copying [{0}] to [{1}]. {2}", src, dst, e.Message);
                // The exception is rethrown out of DoMerge after cleanup; conflicts processed
                // earlier in the loop have already been copied and recorded.
                throw;
            }

            return true;
        }

        private bool ExecuteMerge(
            Codice.Client.Common.ToolData tooldata,
            MergeVariables vars,
            string[] resultFiles)
        {
            // Tools are tried in their configured order; the first one that runs and yields all
            // outputs wins, and false means none did.
            foreach (string strTool in tooldata.Tools)
            {
                if (DoExecuteMerge(strTool, tooldata.FileExtensions, vars, resultFiles))
                    return true;
            }

            return false;
        }

        private bool DoExecuteMerge(
            string tool,
            string fileExtensions,
            MergeVariables vars,
            string[] resultFiles)
        {
            bool bToolExec = false;
            try
            {
                bToolExec = ExternalToolExec.ExecuteTool(
                    tool, fileExtensions, vars, true, true, null);
            }
            catch (System.Exception ex)
            {
                mLog.Error(ex.Message);
                // Any launch exception becomes MERGETOOLS_UNCORRECT_DEFINED naming this tool,
                // which ends ExecuteMerge instead of moving on to the next tool.
                throw new Codice.Client.Common.CmClientException(
                    "MERGETOOLS_UNCORRECT_DEFINED", new object[] { tool });
            }

            if (!bToolExec)
                return false;

            // A successful run is not enough on its own: each expected result file must exist,
            // otherwise the next tool is tried.
            foreach (string resultFile in resultFiles)
            {
                if (!File.Exists(resultFile))
                    return false;
            }

            return true;
        }

        private string ParametrizeConflict(
            FileConflictWithPath conflict,
            MergeToolArgumentsLists args,
            Codice.Client.Common.RevisionSpecResolver resolver)
        {
            string path = conflict.Path;

            // Base is a RevisionInfo itself, while Src and Dst wrap one, so those two are
            // null-checked before RevInfo is read.
            Codice.CM.Common.RevisionInfo revInfo = conflict.Conflict.Base;
            ParametrizeConflictContributor(revInfo, path, resolver, args.BaseFiles, args.BaseSymbolics);

            revInfo = conflict.Conflict.Src != null ? conflict.Conflict.Src.RevInfo : null;
            ParametrizeConflictContributor(revInfo, path, resolver, args.SrcFiles, args.SrcSymbolics);

            revInfo = conflict.Conflict.Dst != null ? conflict.Conflict.Dst.RevInfo : null;
            ParametrizeConflictContributor(revInfo, path, resolver, args.DstFiles, args.DstSymbolics);

            // The result path is taken from the downloader for the whole conflict and is also
            // returned so SolveMerge can compare and copy it.
            string resultFile = mDownloader.GetResultFile(conflict.Conflict);

            args.ResultFiles.Append(resultFile);

            return resultFile;
        }

        void ParametrizeConflictContributor(
            Codice.CM.Common.RevisionInfo revInfo,
            string path,
            Codice.Client.Common.RevisionSpecResolver resolver,
            StringBuilder names,
            StringBuilder symbolics)
        {
            // A missing contributor writes the literal "null" to both lists, so that positions
            // stay aligned with the other lists.
            if (revInfo == null)
            {
                names.Append(NULL_PATH);
                symbolics.Append(NULL_PATH);
                return;
            }

            names.Append(mDownloader.GetContributorFile(revInfo));
            symbolics.Append(GetSymbolicName(revInfo, path, resolver));
        }

        /// <summary>
        /// All seven lists receive the separator together, so the n-th entry in each refers to the
        /// same conflict.
        /// </summary>
        private void ParametrizeSeparator(MergeToolArgumentsLists args, string separator)
        {
            args.BaseFiles.Append(separator);
            args.BaseSymbolics.Append(separator);
            args.SrcFiles.Append(separator);
            args.SrcSymbolics.Append(separator);
            args.DstFiles.Append(separator);
            args.DstSymbolics.Append(separator);
            args.ResultFiles.Append(separator);
        }


        /// <summary>
        /// Returns the merge tool configured for the conflicted file
        /// </summary>
        private Codice.Client.Common.MergeToolData GetMergeTool(FileConflictWithPath conflict)
        {
            // The whole group goes unmerged when its first conflict lacks a source, even if other
            // conflicts have one.
            if (conflict.Conflict.Src == null)
                return null;

            return Codice.Client.Common.ClientConfig.Get().GetMergeTools(
                conflict.Conflict.Src.RevInfo.Type, conflict.Path);
        }


        /// <summary>
        /// Obtains the symbolic name of every revision.
        /// </summary>
        string GetSymbolicName(
            Codice.CM.Common.RevisionInfo revInfo,
            string path,
            Codice.Client.Common.RevisionSpecResolver revSpecResolver)
        {
            string branchPath = string.Empty;
            string branchName = string.Empty;
            // When BranchId is -1 there is no branch lookup or segment; otherwise the result is
            // path, "#branch", then "#" and the revision spec, e.g. /src/a.c#main#S for spec S.
            if (revInfo.BranchId != -1)
            {
                branchName = GetBrName(revInfo.BranchId);
                branchPath = string.Format("#{0}", branchName);
            }

            string revSpec = "#" + revSpecResolver.GetRevisionSpec(revInfo);

            return path + branchPath + revSpec;
        }

        /// <summary>
        /// Returns the name of the branch searching in the server
        /// </summary>
        string GetBrName(long brId)
        {
            // A cache miss resolves the repository from mRepSpec, asks that server's branch
            // handler, and stores the name. The cache is keyed only by branch id.
            if (mBrNames.ContainsKey(brId))
                return mBrNames[brId];

            Codice.Client.Common.SpecResolver resolver = new Codice.Client.Common.SpecResolver();

            Codice.CM.Common.RepositoryInfo repInfo =
                resolver.GetObjectInfoFromSpec(mRepSpec) as Codice.CM.Common.RepositoryInfo;
            Codice.CM.Common.BranchInfo branchInfo =
                Codice.Client.Common.CmConnection.Get().GetBranchHandler(mRepSpec.Server).GetBranchInfo(
                    repInfo.Id, brId);

            // An unknown branch aborts the merge with BR_NOT_FOUND.
            if (branchInfo == null)
            {
                throw new Codice.CM.Common.CmException("BR_NOT_FOUND", new object[] { brId });
            }

            mBrNames.Add(brId, branchInfo.Name);

            return branchInfo.Name;
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
        protected static Dictionary<long, string> mBrNames = new Dictionary<long, string>();

        /// <summary>
        /// Seven parallel lists, one comma-separated entry per conflict, passed to the tool as the
        /// BASE, SOURCE, DESTINATION, OUTPUT and symbolic-name variables.
        /// </summary>
        class MergeToolArgumentsLists
        {
            internal StringBuilder BaseFiles = new StringBuilder();
            internal StringBuilder SrcFiles = new StringBuilder();
            internal StringBuilder DstFiles = new StringBuilder();

            internal StringBuilder BaseSymbolics = new StringBuilder();
            internal StringBuilder SrcSymbolics = new StringBuilder();
            internal StringBuilder DstSymbolics = new StringBuilder();

            internal StringBuilder ResultFiles = new StringBuilder();
        }

        const string ITEM_SEPARATOR = ",";
        const string NULL_PATH = "null";

        IList<FileConflictWithPath> mConflicts;

        string mMergeResolutionType;
        string mComparisonMethod;
        string mEncoding;
        Codice.Client.Commands.MergeContributorType mContributor;

        Codice.Client.Common.MergeToolData mMergeToolData;
        ContributorFileDownloader mDownloader;

        Codice.CM.Common.RepositorySpec mRepSpec;

        Codice.Client.Commands.ICmdNotifier cmdNotifier;

        Codice.CM.Interfaces.IItemHandler mItemHandler = null;

        List<FileConflictWithPath> mFilesToCheckout = new List<FileConflictWithPath>();
    }
}
