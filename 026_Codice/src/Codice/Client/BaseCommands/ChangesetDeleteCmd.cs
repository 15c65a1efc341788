/*
 * Implements a console command that deletes one changeset named by a spec argument. Execute checks
 * the options and argument count, parses the spec, resolves the repository and the changeset, and
 * uses IsChangesetCurrentBranchHead to see whether the target is the head of the workspace's
 * working branch. In that case it refuses to run while the workspace has pending changes. After
 * ChangesetDeleteCmdImpl removes the changeset, it silently updates the workspace. Usage errors
 * and a refused delete return 1, an unknown changeset throws, and success returns 0.
 */
using System;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ChangesetDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGESET_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGESET_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGESET_DELETE");
        }

        /// <summary>
        /// A bad option or fewer than three arguments prints the usage text and returns 1 before
        /// any spec is read or resolved.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string messageError;

            if (!CheckCommandOptions.Check(cla, null, out messageError))
            {
                notifier.NotifyError(messageError);
                notifier.NotifyError(GetUsage(cla));

                return 1;
            }

            if (cla.ArgumentCount() < 3)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // ReadArgument consumes the next argument, and BuildChangesetSpec parses it against
            // the current repository, passing unparsable text to ExceptIncorrectSpec.
            ChangesetSpec parsedChangesetSpec = BuildChangesetSpec(cla.ReadArgument());

            RepositoryInfo repInfo =
                new SpecResolver(GetCurrentRepository()).
                    GetRepInfo(parsedChangesetSpec.repSpec);

            ChangesetInfo targetCset =
                new SpecResolver(GetCurrentRepository()).ResolveChangesetSpec(parsedChangesetSpec);

            if (targetCset == null)
            {
                throw new CmClientException(
                    "CMD_ERROR_NO_SUCH_CHANGESET",
                    parsedChangesetSpec.csNumber,
                    parsedChangesetSpec.repSpec.ToString());
            }

            string workspacePath = GetWorkspacePath(cla);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(workspacePath, false);

            bool isCurrentBranchHead = IsChangesetCurrentBranchHead(wkInfo, targetCset, repInfo);

            // The pending-changes check runs before RemoveChangeset, so a refused delete leaves
            // the repository untouched.
            if (isCurrentBranchHead)
            {
                ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo, WorkspaceCommandType.Standard);
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SearchingForChanged));

                // HasChanges is shared with ChangesetMoveCmd. Any changed, checked-out, added,
                // deleted, moved, copied or replaced item blocks the delete.
                if (ChangesetMoveCmd.HasChanges(wkInfo))
                    throw new Exception(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CannotDeleteChangesetWithPendingChanges));
            }

            ChangesetDeleteCmdImpl deleteCmdImpl = new ChangesetDeleteCmdImpl(notifier);

            // A false result from the server is turned into a readable error that names the
            // changeset. A changeset that cannot be resolved makes RemoveChangeset throw instead.
            bool success = deleteCmdImpl.RemoveChangeset(parsedChangesetSpec);
            if (!success)
            {
                notifier.NotifyError(GetErrorMessage(parsedChangesetSpec));
                return 1;
            }

            // The workspace is updated only when its working branch head was removed, and
            // UpdateFlags.Silent keeps the update quiet.
            if (isCurrentBranchHead)
            {
                UpdateCmdImpl updCmdImpl = new UpdateCmdImpl(notifier);
                updCmdImpl.Update(wkInfo.ClientPath, UpdateFlags.Silent);
            }

            return 0;

        }

        static ChangesetSpec BuildChangesetSpec(string csetSpec)
        {
            SpecGenerator generator = new SpecGenerator(GetCurrentRepository());
            ChangesetSpec result = generator.GenChangesetSpec(false, csetSpec);

            if (result == null)
                generator.ExceptIncorrectSpec(csetSpec);

            return result;
        }

        /// <summary>
        /// Returns true only when all three checks hold: the workspace has a working branch, the
        /// target's repository equals the current one, and the branch's head changeset id equals
        /// the target's. For example, a working branch with head 57 and a target changeset 57 in
        /// the same repository gives true, while target 56 gives false.
        /// </summary>
        static bool IsChangesetCurrentBranchHead(
            WorkspaceInfo wkInfo, ChangesetInfo targetCset, RepositoryInfo targetRepo)
        {
            BranchInfo currentBranch = WorkingBranchCalculator.GetWorkingBranch(wkInfo);

            if (currentBranch == null)
                return false;

            if (!targetRepo.Equals(GetCurrentRepository()))
                return false;

            return currentBranch.Changeset == targetCset.ChangesetId;
        }

        /// <summary>
        /// Builds a cs:number@repository@server name and wraps it in the localized
        /// UnableToRemoveCset message. For example, changeset 42 in repository code on server
        /// localhost:8087 gives cs:42@code@localhost:8087.
        /// </summary>
        static string GetErrorMessage(ChangesetSpec csetSpec)
        {
            string csetName = string.Format("cs:{0}@{1}@{2}",
                    csetSpec.csNumber, csetSpec.repSpec.Name, csetSpec.repSpec.Server);

            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.UnableToRemoveCset, csetName);
        }
    }
}
