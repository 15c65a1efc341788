/*
 * Runs the console diff command. It checks the options, reads up to three positional arguments and
 * uses TreeDiffer to tell specs that name whole trees from specs that name single revisions. Tree
 * results are printed by DiffPrinter and can also be downloaded. When a path narrows a tree diff,
 * the one matching change is found and its base and revision ids are passed to DiffRevisions,
 * which hands the two specs to DiffCmdImpl to open a diff tool. Bad options or a missing argument
 * return 1, while other failures surface as exceptions.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class DiffCmd : BaseConsoleCmd
    {
        public const string CLEAN_CALCULATE_MERGES_KEY = "CALCULATING_MERGES";
        public const string CLEAN_TOTAL_MERGES_KEY = "START_SKIP_CSETS";
        public const string CLEAN_PROCESS_CSET_KEY = "PROCESSING_CSET";
        public const string CLEAN_FINISH = "CLEAN_FINISH";

        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_DIFF");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_DIFF");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_DIFF");
        }

        /// <summary>
        /// Returns 1 only for rejected options or missing arguments; every successful branch
        /// returns 0 or the result of a helper.
        /// </summary>
        public override int Execute(Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;

            string[] alwaysSupportedOptions = new string[] {
                "--comparisonmethod","--ignore","--encoding","--added","--changed",
                "--moved","--deleted","--repositorypaths","--format","--clean",
                "--forapplying","--download","--dateformat","--fullpaths",
                "--fullpath","--fp","--integration"};

            string message;
            // Any option outside alwaysSupportedOptions fails the check, and the message it fills
            // in is reported as the error.
            if (!CheckCommandOptions.Check(cla, alwaysSupportedOptions, out message))
            {
                cmdNotifier.NotifyError(message);
                return 1;
            }

            string leftSpec = cla.ReadArgument();
            string rightSpec = cla.ReadArgument();
            string path = cla.ReadArgument();
            // The branches below use argCount as the number of positional arguments given. Three
            // means two specs plus a path, two means two specs or a spec plus a path, and one
            // means a single spec.
            int argCount = cla.ArgumentReadCount();
            if (argCount < 1)
            {
                cmdNotifier.NotifyError(GetUsage(cla));
                return 1;
            }

            RepositoryInfo repInfo = GetCurrentRepository();
            WorkspaceInfo wkInfo = GetCurrentWorkspace(false);

            TreeDiffer.Flags flags = new TreeDiffer.Flags(cla);
            TreeDiffer differ = new TreeDiffer(repInfo, wkInfo, flags, this);

            TreeDiffer.Result diffTwoSpecs;
            // With three arguments both specs must describe trees, because the path can only be
            // looked up inside a tree diff.
            if (argCount == 3)
            {
                diffTwoSpecs = differ.DiffTwoSpecs(leftSpec, rightSpec);
                if (diffTwoSpecs == null)
                    throw new CmClientException(
                        "ERROR_TWO_CSET_WITH_PATH_DIFF",
                        leftSpec, rightSpec);

                return FindAndDiffRevisions(cmdNotifier, cla, path, wkInfo, diffTwoSpecs, flags);
            }

            if (argCount == 2)
            {
                // Two arguments are first tried as two tree specs. If that fails, the first is
                // tried as a tree spec and the second as a path inside it. Otherwise both are
                // diffed as revision specs.
                diffTwoSpecs = differ.DiffTwoSpecs(leftSpec, rightSpec);
                if (diffTwoSpecs != null)
                {
                    DiffPrinter.PrintDiffs(
                        wkInfo, diffTwoSpecs.RepInfo,
                        diffTwoSpecs.Diffs, flags, cmdNotifier);
                    DownloadDiffs(
                        diffTwoSpecs.Diffs, flags.SelectedChanges, flags.DownloadDir);
                    return 0;
                }

                TreeDiffer.Result diffOneSpec = differ.DiffOneSpec(leftSpec);
                if (diffOneSpec != null)
                {
                    return FindAndDiffRevisions(cmdNotifier, cla,
                        rightSpec, wkInfo, diffOneSpec, flags);
                }

                return DiffRevisions(cmdNotifier, cla,
                    leftSpec, rightSpec, repInfo, wkInfo);
            }

            // Only the one-argument case can reach this point, since counts below 1 returned
            // earlier and counts of 2 or 3 returned in their branches.
            CmAssert.AssertAreEqual(1, argCount, "Invalid arg count");

            TreeDiffer.Result diffOneSpec_1 = differ.DiffOneSpec(leftSpec);
            if (diffOneSpec_1 == null)
            {
                // With a null second spec, DiffRevisions moves leftSpec to the right side, so
                // DiffCmdImpl works out the left side itself.
                return DiffRevisions(cmdNotifier, cla,
                    leftSpec, null, repInfo, wkInfo);
            }

            DiffPrinter.PrintDiffs(wkInfo, diffOneSpec_1.RepInfo,
                                   diffOneSpec_1.Diffs, flags, this);

            DownloadDiffs(diffOneSpec_1.Diffs, flags.SelectedChanges, flags.DownloadDir);

            return 0;
        }

        /// <summary>
        /// Reduces a tree diff to one file change matching path, then diffs that change's two
        /// revisions. For example, a Changed entry with Base id 10 and RevInfo id 11 becomes
        /// "revid:10" against "revid:11". An Added entry has no Base, so the left spec is null. A
        /// Deleted entry has no RevInfo, so the right spec is null and DiffRevisions swaps the base
        /// onto the right.
        /// </summary>
        static int FindAndDiffRevisions(
            ICmdNotifier notifier,
            Client.Common.CommandLineArguments cla,
            string path,
            WorkspaceInfo wkInfo,
            TreeDiffer.Result result,
            TreeDiffer.Flags flags)
        {
            IList<Difference> foundMatchingChange =
                new List<Difference>();
            foreach (ClientDiff diff in result.Diffs)
            {
                // Moved entries are dropped before IsValidStatus runs, so the moved selection
                // never affects this search.
                if (diff.Diff.Status == Difference.DiffNodeStatus.Moved)
                    continue;

                if (!IsValidStatus(diff.Diff.Status, flags))
                    continue;

                if (PathHelper.DoPathTailsMatch(diff.Diff.Path, path))
                    foundMatchingChange.Add(diff.Diff);
            }

            Difference uniqueDiff = GetUniqueDifference(path, foundMatchingChange);
            if (uniqueDiff == null)
            {
                PrintNonUniquePathMessage(notifier, path, foundMatchingChange);
                return 1;
            }

            string leftSpec = (uniqueDiff.Base == null)
                ? null : "revid:" + uniqueDiff.Base.Id;

            string rightSpec = (uniqueDiff.RevInfo == null)
                ? null : "revid:" + uniqueDiff.RevInfo.Id;

            return DiffRevisions(notifier, cla, leftSpec, rightSpec,
                result.RepInfo, wkInfo);
        }

        /// <summary>
        /// Accepts a status only when the matching selection flag (added, changed, deleted or
        /// moved) is set. Any other status returns false.
        /// </summary>
        static bool IsValidStatus(
            Difference.DiffNodeStatus status,
            TreeDiffer.Flags flags)
        {
            if (status == Difference.DiffNodeStatus.Added && flags.SelectedChanges.bAdded)
                return true;

            if (status == Difference.DiffNodeStatus.Changed && flags.SelectedChanges.bChanged)
                return true;

            if (status == Difference.DiffNodeStatus.Deleted && flags.SelectedChanges.bDeleted)
                return true;

            if (status == Difference.DiffNodeStatus.Moved && flags.SelectedChanges.bMoved)
                return true;

            return false;
        }

        /// <summary>
        /// Returns null when nothing matched. With several matches it picks one only if path starts
        /// with a directory separator, returning the first candidate that PathHelper.DoPathsMatch
        /// accepts as the full path. A relative path matching two entries therefore yields null and
        /// an ambiguity message.
        /// </summary>
        static Difference GetUniqueDifference(
            string path,
            IList<Difference> matchingDiffs)
        {
            if (matchingDiffs.Count == 0)
                return null;

            if (matchingDiffs.Count == 1)
                return matchingDiffs[0];

            char dirSep = PathHelper.GetDirectorySeparatorChar(path);
            if (matchingDiffs.Count > 1 && path.IndexOf(dirSep) == 0)
            {
                foreach (Difference diff in matchingDiffs)
                {
                    if (PathHelper.DoPathsMatch(path, diff.Path))
                        return diff;
                }
            }

            return null;
        }

        /// <summary>
        /// With no candidates it reports that the path was not found. Otherwise it reports that the
        /// path is not unique and lists each candidate path as its own error line.
        /// </summary>
        static void PrintNonUniquePathMessage(
            ICmdNotifier notifier,
            string path,
            IList<Difference> matchingDiffs)
        {
            if (matchingDiffs.Count == 0)
            {
                notifier.NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.PathNotFoundInDiff), path));
                return;
            }

            notifier.NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.PathNotUnique), path));

            foreach (Difference diff in matchingDiffs)
                notifier.NotifyError(diff.Path);
        }

        /// <summary>
        /// Does nothing unless a download directory was given. The directory string is converted to
        /// a platform path before DiffDownloader saves the selected changes.
        /// </summary>
        static void DownloadDiffs(
            List<ClientDiff> diffs,
            Client.BaseCommands.Differences.DiffSelectedUserChanges selectedChanges,
            string downloadOutputDir)
        {
            if (string.IsNullOrEmpty(downloadOutputDir))
                return;

            Client.BaseCommands.Differences.DiffDownloader downloader =
                new Client.BaseCommands.Differences.DiffDownloader(
                    Client.Common.Platform.GetPath(downloadOutputDir), selectedChanges);

            downloader.DownloadDifferences(diffs);
        }

        /// <summary>
        /// Handles one or two revision specs. A lone spec ends up on the right with a null left,
        /// and DiffCmdImpl then resolves a left side for it. --comparisonmethod takes priority over
        /// --ignore. The symbolic names, default paths, file extension and launcher are all passed
        /// as null, with bShowDialog true. It always returns 0, because failures inside DiffBySpec
        /// throw.
        /// </summary>
        static int DiffRevisions(
            ICmdNotifier notifier,
            Client.Common.CommandLineArguments cla,
            string param0,
            string param1,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo)
        {
            string leftSpec = param0;
            string rightSpec = param1;
            if (param1 == null)
            {
                rightSpec = leftSpec;
                leftSpec = null;
            }

            string comparisonMethod = cla["--comparisonmethod"];
            if (comparisonMethod == null)
                comparisonMethod = cla["--ignore"];

            DiffCmdImpl diffCmdImpl = new DiffCmdImpl(notifier);
            diffCmdImpl.DiffBySpec(
                leftSpec, rightSpec,
                null, null,
                null, null,
                comparisonMethod,
                cla["--encoding"],
                null,
                currentRepInfo, currentWkInfo,
                null, true);

            return 0;
        }
    }
}
