/*
 * Lists the pending merge links of the workspace that contains a path, with the current directory
 * as the default. Execute first builds two format strings from --format and --dstformat, or from
 * localized defaults, storing them in mFormat and mDstFormat before any link is printed. The links
 * come grouped by mount point from the operations handler. Each link prints its source changeset
 * and branch, and a destination part is appended when a base changeset exists. Any exception
 * becomes an error message and exit code -1.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    class ShowPendingMergeLinksCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_GETSTATUS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_GETSTATUS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_GETSTATUS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string errorMsg;

            if (!CheckCommandOptions.Check(cla, GetOptions(), out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            ReadMachineReadableOptions(cla);

            // The field names are listed in the same order as the arguments that
            // NotifyPendingMergeLink passes to string.Format, so each name lines up with its
            // positional slot.
            mFormat = FormatString.GetInfoFormatString(
                cla["--format"],
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgPendingMergelink),
                "mergetype",
                "changesetid",
                "branch",
                "repository",
                "server");

            mDstFormat = FormatString.GetInfoFormatString(
                cla["--dstformat"],
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgPendingDstMergelink),
                "changesetid",
                "branch",
                "repository",
                "server");

            try
            {
                string argument = cla.ReadArgument();
                if (argument == null)
                    argument = CurrentDirectory.Get();

                WorkspaceInfo wkInfo = GetWorkspaceFromPath(argument, true);

                IDictionary<MountPoint, IList<PendingMergeLink>> pendingsPerRepo =
                    GetPendingMergeLinks(wkInfo);

                // A null dictionary means there is nothing to report, and the command ends with
                // code 0.
                if (pendingsPerRepo == null)
                    return 0;

                foreach (MountPoint mount in pendingsPerRepo.Keys)
                {
                    IList<PendingMergeLink> pendingMergelinks =
                        pendingsPerRepo[mount];

                    // Resolves the repository for each mount point before the null-list check, so
                    // this lookup runs even for mount points that are then skipped.
                    RepositoryInfo repInfo =
                        RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

                    if (pendingMergelinks == null)
                        continue;

                    foreach (PendingMergeLink link in pendingMergelinks)
                    {
                        NotifyPendingMergeLink(notifier, repInfo, link);
                    }
                }
            }
            catch (System.Exception ex)
            {
                notifier.NotifyError(ex.Message);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the mFormat and mDstFormat fields that Execute set, so it must not run before
        /// Execute has built them.
        /// </summary>
        private void NotifyPendingMergeLink(
            ICmdNotifier notifier, RepositoryInfo repInfo,
            PendingMergeLink link)
        {
            string strSrcBranch = GetBranch(repInfo, link.SourceChangesetId);
            string strDstBranch = GetBranch(repInfo, link.BaseChangesetId);

            string format = mFormat;

            string message = string.Format(format,
                MergeTypeResolver.GetMergeTypeString(link.MergeType),
                link.SourceChangesetId,
                strSrcBranch,
                repInfo.Name,
                repInfo.Server);

            // A base changeset id of -1 means no destination; the destination part is then
            // omitted, and strDstBranch stays null.
            if (link.BaseChangesetId != -1)
            {
                message += string.Format(mDstFormat,
                    link.BaseChangesetId,
                    strDstBranch,
                    repInfo.Name,
                    repInfo.Server);
            }

            // Passes both the formatted text and the separate values to NotifyRawMessage,
            // including the base id even when it is -1.
            notifier.NotifyRawMessage(message,
                MergeTypeResolver.GetMergeTypeString(link.MergeType),
                link.SourceChangesetId,
                link.BaseChangesetId,
                strSrcBranch,
                strDstBranch,
                repInfo.Name,
                repInfo.Server);
        }

        /// <summary>
        /// Returns null for -1 without contacting the server. Otherwise it makes two calls,
        /// changeset id to branch id and then branch id to branch name, both on the repository's
        /// server.
        /// </summary>
        static string GetBranch(RepositoryInfo repInfo, long changesetId)
        {
            if (changesetId == -1)
                return null;

            IItemHandler handler = CmConnection.Get().GetItemHandler(repInfo.Server);

            ChangesetInfo srcChangesetInfo =
                handler.GetChangesetInfo(repInfo.Id, changesetId);

            IBranchHandler branchHandler =
                CmConnection.Get().GetBranchHandler(repInfo.Server);

            BranchInfo branchInfo = branchHandler.GetBranchInfo(repInfo.Id,
                srcChangesetInfo.BranchId);

            return branchInfo.BranchName;
        }

        static IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(
            WorkspaceInfo wkInfo)
        {
            IOperationsHandler handler = CmConnection.Get().GetOperationsHandler();
            return handler.GetAllPendingMergeLinks(wkInfo);
        }

        /// <summary>
        /// Adds the shared machine-readable options to --format and --dstformat, so
        /// CheckCommandOptions.Check accepts them too.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string> { "--format", "--dstformat" };
            KnownCommandOptions.MachineReadable.Add(options);
            return options;
        }

        string mFormat = string.Empty;
        string mDstFormat = string.Empty;
    }
}
