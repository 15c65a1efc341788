/*
 * Execute checks that only the format, date format and encoding options are given, finds the
 * workspace of the path and asks the connection for its pending merge links grouped by mount
 * point. For each mount with links, it resolves the repository and hands the distinct source
 * branches to one query formatter, which prints a prefix first and a suffix last. It returns 1 on
 * bad options and 0 otherwise.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Prints the source branches of the merges pending to be checked in in the workspace that
    /// contains the given path (the current directory by default), through the same formatter as
    /// branch queries.
    /// </summary>
    public class BranchShowMergesCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                       "CMD_DESCRIPTION_BRANCH_SHOWMERGES");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_SHOWMERGES");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_SHOWMERGES");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier writer = this;

            string[] allowedArguments = new string[]
            {
                "--format",

                "--dateformat",

                "--encoding"
            };

            string error;
            if (!CheckCommandOptions.Check(cla, allowedArguments, out error))
            {
                writer.NotifyError(error);
                return 1;
            }

            string path = cla.ReadArgument();
            if (string.IsNullOrEmpty(path))
                path = CurrentDirectory.Get();

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path, true);

            IDictionary<MountPoint, IList<PendingMergeLink>> pendingsPerRepo =
                CmConnection.Get().GetOperationsHandler().GetAllPendingMergeLinks(wkInfo);

            System.Text.Encoding asEncoding = XmlOutputSerializer.GetEncoding(
                cla["--encoding"]);
            QueryFormatter queryFormatter = new QueryFormatter(
                writer, EnumQueryObjectType.Branch, cla["--format"], cla["--dateformat"],
                null, asEncoding);

            // The prefix and suffix are printed even when there are no pending merges, so the
            // output keeps its outer form with no results inside.
            queryFormatter.PrintPreffix();

            if (pendingsPerRepo != null)
            {
                foreach (MountPoint mount in pendingsPerRepo.Keys)
                {
                    // A mount with a null link list is skipped and prints no result.
                    if (pendingsPerRepo[mount] == null)
                        continue;

                    RepositoryInfo repInfo =
                        RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

                    // Each mount prints as its own query result, so the same branch can appear
                    // once per mount point.
                    queryFormatter.PrintQueryResult(repInfo, null,
                        GetSourceBranches(repInfo, pendingsPerRepo[mount]));
                }
            }

            queryFormatter.PrintSuffixAndDump();

            return 0;
        }

        static List<BranchInfo> GetSourceBranches(
            RepositoryInfo repInfo, IList<PendingMergeLink> links)
        {
            // The handlers are fetched once per repository and reused for every link.
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(repInfo.Server);

            List<BranchInfo> result = new List<BranchInfo>();
            HashSet<long> branchIds = new HashSet<long>();

            foreach (PendingMergeLink link in links)
            {
                ChangesetInfo csetInfo = itemHandler.GetChangesetInfo(
                    repInfo.Id, link.SourceChangesetId);

                // HashSet.Add returns false for a branch already seen, so each branch is listed
                // once, in order of first appearance. Example: sources cs 10 and 12 on branch 5
                // and cs 20 on branch 7 give branch 5, then branch 7.
                if (branchIds.Add(csetInfo.BranchId))
                    result.Add(branchHandler.GetBranchInfo(repInfo.Id, csetInfo.BranchId));
            }

            return result;
        }
    }
}
