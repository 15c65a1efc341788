/*
 * Console command that sends workspace subcommands to the right class. The first argument picks
 * create, delete, list, move or rename, or one of their short aliases; it is read off the
 * arguments, and the chosen command runs with what is left. Help, usage and description come from
 * the subcommand when one is found, and from this command's own localized text otherwise. With no
 * argument the command lists workspaces, and an unknown first word with at least two arguments
 * falls back to create.
 */
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;


namespace Codice.Client.BaseCommands
{
    public class WorkspaceCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            // CreateSubCommand is passed in so help picks the subcommand by the same rules as
            // Execute, and a matching keyword is read off cla here as well.
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription());
        }

        public override string GetUsage(CommandLineArguments cla)
        {
            // With no argument, null is passed so the general workspace usage is shown rather than
            // the list command's.
            return SubCommandHelpBuilder.GetUsage(
                string.IsNullOrEmpty(cla.PeekArgument()) ?
                    null : SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                string.IsNullOrEmpty(cla.PeekArgument()) ?
                    null : SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla, DoGetDescription(), DoGetUsage(), DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            BaseConsoleCmd incomingCmd = SubCommandFactory.GetSubCommand(
                cla, this, CreateSubCommand);

            // Null comes only from the default case with fewer than two arguments; usage is
            // printed and the exit code is 1.
            if (incomingCmd == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            // The subcommand gets cla with the keyword already read, so its own arguments come
            // first.
            return incomingCmd.Execute(cla);
        }

        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string topic = cla.PeekArgument();
            // A bare "workspace" behaves like "workspace list".
            if (string.IsNullOrEmpty(topic))
                return new WorkspaceListCmd();

            // Known keywords are read off the arguments; the default case leaves them in place so
            // the create command can read them as name, path and repository.
            bool shiftArgument = true;

            BaseConsoleCmd incomingCmd = null;

            switch (topic)
            {
                case "create":
                case "mk":
                    incomingCmd = new WorkspaceCreateCmd();
                    break;

                case "delete":
                case "rm":
                    incomingCmd = new WorkspaceDeleteCmd();
                    break;

                case "list":
                case "ls":
                    incomingCmd = new WorkspaceListCmd();
                    break;

                case "move":
                case "mv":
                    incomingCmd = new WorkspaceMoveCmd();
                    break;

                case "rename":
                    incomingCmd = new WorkspaceRenameCmd();
                    break;

                default:
                    shiftArgument = false;

                    //In pre 5.0, the create cmd was executed with no argument.
                    //${cm} workspace <wkPath> <repspec>
                    //${cm} workspace <repspec> [<wkPath>]
                    if (cla.ArgumentCount() >= 2)
                        incomingCmd = new WorkspaceCreateCmd();
                    break;
            }

            if (shiftArgument)
                cla.ReadArgument();

            return incomingCmd;
        }
    }
}
