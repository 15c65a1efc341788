/*
 * Prints the owner of each object named on the command line, including the owner's name and
 * whether it is a user or a group. Bad specs, unresolved objects and objects without an owner are
 * reported and skipped, and the loop continues. A repository-based spec whose repository cannot be
 * found ends the command with a CmException. The exit code is 0 whenever at least one argument was
 * read, even if every one failed; with no arguments, usage is printed and 1 is returned.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class ShowOwnerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string errorMsg;

            if (!CheckCommandOptions.Check(cla, null, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            RepositoryInfo currRepInfo = GetCurrentRepository();

            string argument;
            SpecGenerator specGen = new SpecGenerator();
            while ((argument = cla.ReadArgument()) != null)
            {
                ObjectSpec spec = specGen.GetObjectSpec(argument);
                if (spec == null)
                {
                    notifier.NotifyError(specGen.GetIncorrectSpecError(argument));
                    continue;
                }

                SpecResolver resolver = new SpecResolver(currRepInfo);
                // Checks the repository part first, so a missing repository raises its own
                // exception instead of the generic incorrect-spec error below.
                if (spec is RepObjectSpec)
                {
                    if (resolver.GetRepInfo(((RepObjectSpec)spec).repSpec) == null)
                    {
                        throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                            argument, "br:/main/task001@rep:default@localhost:8084");
                    }
                }

                ObjectInfo objInfo = resolver.GetObjectInfoFromSpec(spec);
                if (objInfo == null)
                {
                    notifier.NotifyError(specGen.GetIncorrectSpecError(argument));
                    continue;
                }

                SEID seid = objInfo.Owner;
                if (seid == null)
                {
                    notifier.NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdSetOwnerMsg, string.Empty));
                    continue;
                }

                // The owner's name is looked up on the default server, whatever server the spec
                // named.
                string name = UserInfo.Get().GetNameFromSeidOnDefaultServer(seid);
                string seidType = BaseCommandsLocalization.GetString(
                    seid.IsGroup ? BaseCommandsLocalization.Name.TypeGroup :
                    BaseCommandsLocalization.Name.TypeUser);

                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdSetOwnerMsgExtended, argument, name, seidType));
            }

            // Success depends only on whether any argument was consumed, not on whether any owner
            // was printed.
            if (cla.ArgumentReadCount() > 0)
                return 0;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }
    }
}
