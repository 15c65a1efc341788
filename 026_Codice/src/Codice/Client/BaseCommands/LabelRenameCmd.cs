/*
 * Renames a label from the command line. Its help text comes from localized resources, and Execute
 * checks the options, reads the label spec and the new name, and passes both to
 * Labeler.RenameLabel for the current repository.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LabelRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_RENAME");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Commands.ICmdNotifier notifier = this;

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, null, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            string arg1 = cla.ReadArgument();
            string arg2 = cla.ReadArgument();

            // Both positional arguments are required; a missing or empty one prints the usage text
            // and returns 1 without contacting the server.
            if (string.IsNullOrEmpty(arg1) || string.IsNullOrEmpty(arg2))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            return Labeler.RenameLabel(GetCurrentRepository(), arg1, arg2);
        }
    }
}
