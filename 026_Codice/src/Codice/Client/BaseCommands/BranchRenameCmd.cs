/*
 * Renames a branch given its current spec and a new bare name. No options are accepted. Two
 * positional arguments are required, and a new name written as a branch spec is refused with its
 * own message. The current workspace and repository are then passed with both strings to
 * BranchCmdImpl.RenameBranch.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                       "CMD_DESCRIPTION_BRANCH_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_BRANCH_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_BRANCH_RENAME");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier writer = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                writer.NotifyError(error);
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            // The old branch is kept as raw spec text; it is not parsed here but handed to
            // RenameBranch as typed.
            string oldBrSpecStr = cla.ReadArgument();
            string newBrNameText = cla.ReadArgument();

            // Both reads are attempted before counting, so a missing second argument leaves
            // newBrNameText null and is caught here; the count includes the word "rename".
            if (cla.ArgumentReadCount() < 3)
            {
                writer.NotifyError(GetUsage(cla));
                return 1;
            }

            // The new name must be plain, so for example "br:/main/x" is refused with a dedicated
            // message instead of the usage text.
            if (newBrNameText.StartsWith("br:"))
            {
                writer.NotifyError(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.NewBrNameParamNotBrspec));

                return 1;
            }

            BranchCmdImpl cmd = new BranchCmdImpl(writer);

            // Only the current workspace and repository are supplied here; no repository is taken
            // from the old spec in this method.
            cmd.RenameBranch(
                GetCurrentWorkspace(false),
                GetCurrentRepository(),
                oldBrSpecStr,
                newBrNameText);

            return 0;
        }
    }
}
