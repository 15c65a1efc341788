/*
 * Deletes a single repository named by a spec given on the command line. Execute rejects options
 * and requires a non-empty first argument. It parses that argument into a RepositorySpec, resolves
 * it to a RepositoryInfo, and passes the result to RemoveRepository on the base commands. Missing
 * arguments report usage and return 1, but parse and lookup failures are thrown as CmException
 * rather than returned.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_REPOSITORY_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_REPOSITORY_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_REPOSITORY_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Only the first argument is read, so any further arguments are ignored.
            string repositorySpec = cla.ReadArgument();

            if (string.IsNullOrEmpty(repositorySpec))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator();
            // A null spec here means the text could not be parsed. A null RepositoryInfo below
            // means it parsed, but the resolver found no such repository.
            RepositorySpec repSpec = specGenerator.GenRepositorySpec(false, repositorySpec);

            if (repSpec == null)
                throw new CmException("INCORRECT_REP_CLIENT_SPEC", repositorySpec);

            SpecResolver specResolver = new SpecResolver();
            RepositoryInfo repInfo = specResolver.GetRepInfo(repSpec);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", repositorySpec);

            // Reaching this line means repInfo is non-null, and removal failures propagate from
            // RemoveRepository as exceptions.
            BuildBaseCommands().RemoveRepository(repInfo);
            return 0;
        }
    }
}
