/*
 * Handles the add subcommand. It takes a database name, an alias and a repository server, parses
 * the server into a spec, and has RepositoryCmdImpl register the database under the alias on that
 * server.
 */
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryAddCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REPOSITORY_ADD");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REPOSITORY_ADD");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REPOSITORY_ADD");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;

            string sError;
            // No flags are accepted, so any option is reported as an error together with the
            // usage.
            if (!CheckCommandOptions.Check(cla, null, out sError))
            {
                notifier.NotifyError(sError);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string sRepDbName = cla.ReadArgument();
            string sRepAlias = cla.ReadArgument();
            string sRepServer = cla.ReadArgument();

            // All three positional arguments are required, which also guarantees that
            // AddRepository gets a non-null alias.
            if (sRepDbName == null || sRepAlias == null || sRepServer == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator generator = new SpecGenerator();
            // Local paths are not accepted as the server. A value that cannot be parsed yields
            // null and throws ERROR_INCORRECT_REPSERVERSPEC. Only the Server part of the spec is
            // passed on.
            RepositoryServerSpec repSpec = generator.GenRepositoryServerSpec(
                false /*acceptLocalPath*/,
                sRepServer);

            if (repSpec == null)
                throw new CmException("ERROR_INCORRECT_REPSERVERSPEC", sRepServer);

            RepositoryCmdImpl cmd = new RepositoryCmdImpl(notifier);
            cmd.AddRepository(
                sRepDbName,
                sRepAlias,
                repSpec.Server);
            return 0;
        }
    }
}
