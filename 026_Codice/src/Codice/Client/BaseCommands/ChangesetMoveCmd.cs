/*
 * Implements a console command that moves a changeset to a branch, creating the branch when it
 * does not exist. Execute parses a changeset spec and a branch spec, requires both to name the
 * same repository, resolves the changeset, and checks whether it lies on the workspace's working
 * branch. In that case the command refuses to run while there are pending changes, and it silently
 * updates the workspace after ChangesetMoveCmdImpl performs the move. ChangesetDeleteCmd reuses
 * HasChanges for the same pending-changes check.
 */
using System;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public class ChangesetMoveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_CHANGESET_MOVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_CHANGESET_MOVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_CHANGESET_MOVE");
        }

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

            // A bad option or fewer than four arguments prints the usage text and returns 1.
            if (cla.ArgumentCount() < 4)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator generator = new SpecGenerator(GetCurrentRepository());

            string from = cla.ReadArgument();
            ChangesetSpec csetSpec = generator.GenChangesetSpec(false, from);

            if (csetSpec == null)
                generator.ExceptIncorrectSpec(from);

            string to = cla.ReadArgument();
            BranchSpec branchSpec = generator.GenBranchSpec(false, to);
            if (branchSpec == null)
                generator.ExceptIncorrectSpec(to);

            // A move across repositories is rejected before any server lookup. Because both specs
            // name the same repository, it is resolved from the branch spec.
            if (!csetSpec.repSpec.Equals(branchSpec.repSpec))
                throw new CmClientException("CHANGESET_MOVE_REPOSITORY_MISMATCH");

            RepositoryInfo repInfo = new SpecResolver(GetCurrentRepository()).
                GetRepInfo(branchSpec.repSpec);

            ChangesetInfo parsedChangeset =
                new SpecResolver(GetCurrentRepository()).ResolveChangesetSpec(csetSpec);

            if (parsedChangeset == null)
                throw new CmClientException(
                    "CMD_ERROR_NO_SUCH_CHANGESET",
                    csetSpec.csNumber,
                    csetSpec.repSpec.ToString());

            string workspacePath = GetWorkspacePath(cla);
            var wkInfo = GetWorkspaceFromPath(workspacePath, false);

            BranchInfo currentBranch = WorkingBranchCalculator.GetWorkingBranch(wkInfo);

            // The flag is true when the changeset's branch id matches the working branch id, so it
            // covers any changeset on the working branch, not only its head.
            var isCurrentBranchHead = currentBranch != null && currentBranch.Id == parsedChangeset.BranchId;

            if (isCurrentBranchHead)
            {
                ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo, WorkspaceCommandType.Standard);
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.SearchingForChanged));

                if (HasChanges(wkInfo))
                    throw new Exception(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CannotMoveChangesetWithPendingChanges));
            }

            BranchInfo targetBranchInfo =
                CmConnection.Get().GetBranchHandler(repInfo.Server).
                    GetBranchInfoByName(repInfo.Id, branchSpec.brName);

            // A missing target branch is created from the changeset's parent with an empty
            // comment, which gives the move a destination.
            if (targetBranchInfo == null)
            {
                BranchCmdImpl brCmd = new BranchCmdImpl(notifier);
                targetBranchInfo = brCmd.CreateBranch(repInfo, branchSpec.brName, parsedChangeset.ParentId, string.Empty);
            }

            ChangesetMoveCmdImpl moveCmdImpl = new ChangesetMoveCmdImpl(notifier);

            moveCmdImpl.MoveChangeset(
                repInfo,
                parsedChangeset,
                targetBranchInfo);

            // The workspace is refreshed only when the moved changeset came from its working
            // branch.
            if (isCurrentBranchHead)
            {
                UpdateCmdImpl updCmdImpl = new UpdateCmdImpl(notifier);
                updCmdImpl.Update(wkInfo.ClientPath, UpdateFlags.Silent);
            }

            return 0;
        }

        /// <summary>
        /// Runs a workspace status with seven detection flags: changed, checked-out, added,
        /// deleted, moved, copied and replaced items. The status helper gets a null notifier, and a
        /// null Changes list counts as no changes.
        /// </summary>
        internal static bool HasChanges(WorkspaceInfo wkInfo)
        {
            WorkspaceStatusCmdImpl wsStatusCmdImpl = new WorkspaceStatusCmdImpl(null);
            WorkspaceStatusOptions wsStatusOptions =
                WorkspaceStatusOptions.FindChanged |
                WorkspaceStatusOptions.FindCheckouts |
                WorkspaceStatusOptions.FindAdded |
                WorkspaceStatusOptions.FindDeleted |
                WorkspaceStatusOptions.FindMoved |
                WorkspaceStatusOptions.FindCopied |
                WorkspaceStatusOptions.FindReplaced;

            WorkspaceStatusResult wsStatusResult =
                wsStatusCmdImpl.GetChanges(wkInfo, wsStatusOptions, new MovedMatchingOptions());

            return wsStatusResult.Changes != null && wsStatusResult.Changes.Count > 0;
        }
    }
}
