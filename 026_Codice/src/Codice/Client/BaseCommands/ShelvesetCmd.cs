/*
 * Dispatches the shelveset command to its create, delete or apply subcommand, based on the first
 * free argument. Description, usage, help and execution all resolve the subcommand through
 * SubCommandFactory with CreateSubCommand. A first argument that is not a known keyword selects
 * create and is left unread, so the subcommand sees it as its own argument.
 */
using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShelvesetCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHELVESET");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHELVESET");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHELVESET");
        }

        public override string GetDescription(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetDescription(
                SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription());
        }

        /// <summary>
        /// With no first argument no subcommand is resolved and null is passed, so the top-level
        /// usage is built. Help works the same way, while the description above always resolves a
        /// subcommand.
        /// </summary>
        public override string GetUsage(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetUsage(
                string.IsNullOrEmpty(cla.PeekArgument()) ? null :
                    SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage());
        }

        public override string GetHelp(CommandLineArguments cla)
        {
            return SubCommandHelpBuilder.GetHelp(
                string.IsNullOrEmpty(cla.PeekArgument()) ? null :
                    SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand),
                cla,
                DoGetDescription(),
                DoGetUsage(),
                DoGetHelp());
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            BaseConsoleCmd exec = SubCommandFactory.GetSubCommand(cla, this, CreateSubCommand);
            // When no subcommand is found, the usage text is reported and the call returns an
            // error.
            if (exec != null)
                return exec.Execute(cla);

            notifier.NotifyError(GetUsage(cla));
            return (int)BaseCommandsExitCode.Error;
        }

        /// <summary>
        /// Maps the first argument to a subcommand. Examples: "mk" or "create" gives create, "rm"
        /// or "delete" gives delete, "apply" gives apply. An empty argument and any other word,
        /// such as "src/file.c", both give create.
        /// </summary>
        static BaseConsoleCmd CreateSubCommand(CommandLineArguments cla)
        {
            string subcommand = cla.PeekArgument();
            if (string.IsNullOrEmpty(subcommand))
                return new ShelvesetCreateCmd();

            bool bConsumeArgument = true;

            BaseConsoleCmd result = null;

            switch(subcommand)
            {
                case "create":
                case "mk":
                    result = new ShelvesetCreateCmd();
                    break;
                case "delete":
                case "rm":
                    result = new ShelvesetDeleteCmd();
                    break;
                case "apply":
                    result = new ShelvesetApplyCmd();
                    break;
                default:
                {
                    // An unknown word is treated as the start of create's own arguments, so it is
                    // not consumed; "shelveset src" shelves the path src.
                    bConsumeArgument = false;
                    result = new ShelvesetCreateCmd();
                    break;
                }
            }

            // A keyword is read off the arguments here, so the subcommand's Execute starts at the
            // argument after it.
            if (bConsumeArgument)
                cla.ReadArgument();

            return result;
        }
    }
}
