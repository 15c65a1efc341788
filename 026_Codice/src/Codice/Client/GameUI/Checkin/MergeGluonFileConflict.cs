/*
 * Merges a conflicting file in the workspace with three contributors: the conflict's base
 * revision, its source revision, and the local revision found in the workspace tree. It then
 * writes the merge result over the workspace file. DoMerge collects these contributors and their
 * changesets, and MergeContent runs the merge and returns the path of the result file. Merge uses
 * Forced resolution options built from the GUI client configuration, and after applying the result
 * it rebases the checked-out item onto the conflict source. MergeWithoutRebasingWkRev applies the
 * result with options from the caller and never rebases.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Client.Differences.Merge;
using Codice.Client.Common;
using Codice.CM.Interfaces;
using Codice.CM.Client.Gui;

namespace Codice.Client.GameUI.Checkin
{
    public class MergeGluonFileConflict
    {
        public static bool Merge(
            WorkspaceInfo wkInfo,
            MergeContributorType contributorType,
            GluonFileConflict conflict,
            string wkFilePath,
            FileTypeChecker fileTypeChecker,
            IToolLauncher xMergeLauncher)
        {
            // The resolution type is always Forced here, paired with the caller's contributor
            // type; the comparison method and the two encodings are read from the GUI client
            // configuration on each call.
            MergeResolutionOptions defaultResolutionOptions =
                BuildDefaultMergeResolutionOptions(contributorType,
                    MergeResolutionType.Forced);
            string resultFile;
            // When the merge yields no result, nothing is written to the workspace file and no
            // rebase happens; resultFile is only used on the success path.
            if (!DoMerge(wkInfo, conflict, wkFilePath,
                    fileTypeChecker, xMergeLauncher, defaultResolutionOptions,
                    out resultFile))
                return false;

            // Returns false when applying the result fails, before any rebase happens.
            if (!MergeFileResultApplier.ApplyResult(
                    resultFile,
                    wkFilePath,
                    conflict.Base.Type,
                    null))
                return false;

            // The checked-out revision is rebased onto the conflict source after the result is
            // written. Otherwise the workspace copy would still record the old base and conflict
            // again.
            IOperationsHandler operationsHandler =
                CmConnection.Get().GetOperationsHandler();

            operationsHandler.OpRebaseCheckedOutItem(
                        wkInfo,
                        conflict.Source,
                        wkFilePath);

            return true;
        }
        /// <summary>
        /// Runs the same merge and apply steps as Merge, but with resolution options supplied by
        /// the caller and no rebase, so the checked-out revision keeps recording its old base.
        /// </summary>
        internal static bool MergeWithoutRebasingWkRev(
            WorkspaceInfo wkInfo,
            GluonFileConflict conflict,
            string wkFilePath,
            FileTypeChecker fileTypeChecker,
            IToolLauncher xMergeLauncher,
            MergeResolutionOptions options)
        {
            string resultFile;
            if (!DoMerge(wkInfo, conflict, wkFilePath,
                    fileTypeChecker, xMergeLauncher, options, out resultFile))
                return false;
            return MergeFileResultApplier.ApplyResult(
                resultFile,
                wkFilePath,
                conflict.Base.Type,
                null);
        }

        static bool DoMerge(
            WorkspaceInfo wkInfo,
            GluonFileConflict conflict,
            string wkFilePath,
            FileTypeChecker fileTypeChecker,
            IToolLauncher xMergeLauncher,
            MergeResolutionOptions mergeOptions,
            out string resultFile)
        {
            // The workspace tree node supplies the local revision that acts as the destination
            // contributor; both asserts require the path to be tracked in the workspace with
            // revision info.
            WorkspaceTreeNode wkTreeNode =
                CmConnection.Get().GetWorkspaceTreeHandler()
                    .WkGetWorkspaceTreeNode(wkFilePath);

            CmAssert.AssertIsNotNull(wkTreeNode,
                "the wktreenode is null for the gluon file conflict");

            CmAssert.AssertIsNotNull(wkTreeNode.RevInfo,
                "the revision is null for the gluon file conflict");

            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(
                    conflict.Mount.RepSpec.Server);

            // The downloader is bound to the repository of the conflict's mount and is given the
            // workspace file's extension. The local file is then registered as the content for the
            // workspace revision.
            ContributorFileDownloader downloader =
                new ContributorFileDownloader(
                    itemHandler, conflict.Mount.RepSpec,
                    Path.GetExtension(wkFilePath));

            downloader.AddWorkspaceFileContributor(
                wkTreeNode.RevInfo, wkFilePath);

            SymbolicInfoHelper symbolicInfoHelper = new SymbolicInfoHelper(
                conflict.Mount.RepSpec, itemHandler, wkInfo);

            // Changesets are mapped as source = the conflict source, destination = the workspace
            // revision's changeset, and a single base = the conflict base.
            ContributorsMapping contributorsMapping =
                new ContributorsMapping(
                    conflict.Source.Changeset,
                    wkTreeNode.RevInfo.Changeset,
                    new long[] { conflict.Base.Changeset }, null);

            EnumRevisionType revisionType = RevisionType.GetType(
                wkFilePath, wkTreeNode.RevInfo.Type, fileTypeChecker);

            // The three-way merge input is base = conflict.Base, source = conflict.Source, and
            // destination = the workspace revision, all tied to the conflict's item id and the
            // workspace path.
            MergeFile.RevisionsToMerge revsToMerge =
                MergeFile.RevisionsToMerge.Create(
                    conflict.Base,
                    conflict.Source,
                    wkTreeNode.RevInfo,
                    conflict.ItemId,
                    wkFilePath,
                    revisionType,
                    contributorsMapping,
                    downloader,
                    symbolicInfoHelper,
                    BuildMergeEventArgs());

            return MergeContent(conflict.Mount.RepSpec, revsToMerge,
                wkFilePath, downloader, xMergeLauncher, mergeOptions,
                out resultFile);
        }

        static bool MergeContent(
            RepositorySpec repSpec,
            MergeFile.RevisionsToMerge revsToMerge,
            string wkPath,
            ContributorFileDownloader downloader,
            IToolLauncher xMergeLauncher,
            MergeResolutionOptions mergeOptions,
            out string resultFile)
        {
            // The default resolution and contributor types are taken out of mergeOptions and are
            // also passed along with the whole options object; the merged file's path comes back
            // through resultFile.
            return MergeFile.TryMergeFile(
                repSpec, revsToMerge, wkPath,
                mergeOptions.DefaultMergeResolutionType,
                mergeOptions.DefaultMergeContributorType,
                mergeOptions, false,
                downloader, xMergeLauncher, out resultFile);
        }

        static MergeProgressEventArgs BuildMergeEventArgs()
        {
            return new MergeProgressEventArgs();
        }

        /// <summary>
        /// The resolution type is stored by its enum name, so Forced becomes the string "Forced";
        /// the two trailing flags are always false.
        /// </summary>
        static MergeResolutionOptions
            BuildDefaultMergeResolutionOptions(
                MergeContributorType contributorType,
                MergeResolutionType resolutionType)
        {
            return new MergeResolutionOptions(
                resolutionType.ToString(), contributorType,
                GuiClientConfig.Get().Configuration.ComparisonMethod,
                GuiClientConfig.Get().Configuration.Encoding,
                GuiClientConfig.Get().Configuration.ResultEncoding,
                false, false);
        }
    }
}
