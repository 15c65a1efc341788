/*
 * Renames a repository. Execute accepts either two arguments (an existing repository spec and the
 * new name) or one argument (the new name alone). With one argument, the repository returned by
 * GetCurrentRepository is renamed. GetRepositoryInfo turns the spec, or its absence, into a
 * RepositoryInfo or throws CmException, and RepositoryCmdImpl performs the rename with the
 * command's notifier.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryRenameCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_REPOSITORY_RENAME");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_REPOSITORY_RENAME");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_REPOSITORY_RENAME");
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

            string rawRepSpec = cla.ReadArgument();
            string newRepName = cla.ReadArgument();

            // With exactly one argument, that argument becomes the new name and the spec becomes
            // empty, so GetRepositoryInfo falls back to the current repository. With no arguments
            // both values stay null and the check below reports usage.
            if (newRepName == null)
            {
                newRepName = rawRepSpec;
                rawRepSpec = string.Empty;
            }

            if (newRepName == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            RepositoryCmdImpl repCmdImpl = new RepositoryCmdImpl(notifier);
            // The repository is resolved only after the arguments are validated, so lookup
            // exceptions escape Execute instead of becoming an exit code.
            repCmdImpl.RenameRepository(GetRepositoryInfo(rawRepSpec), newRepName);
            return 0;
        }

        /// <summary>
        /// An empty spec uses GetCurrentRepository. Otherwise the spec is parsed and then resolved.
        /// An unparsable spec raises INCORRECT_REP_CLIENT_SPEC and a missing repository raises
        /// REP_NOT_FOUND, so the method never returns null.
        /// </summary>
        RepositoryInfo GetRepositoryInfo(string rawRepSpec)
        {
            RepositoryInfo repInfo;
            if (string.IsNullOrEmpty(rawRepSpec))
            {
                repInfo = GetCurrentRepository();

                if (repInfo != null)
                    return repInfo;

                throw new CmException("REP_NOT_FOUND", rawRepSpec);
            }

            SpecGenerator specGenerator = new SpecGenerator();
            RepositorySpec repSpec = specGenerator.GenRepositorySpec(false, rawRepSpec);

            if (repSpec == null)
                throw new CmException("INCORRECT_REP_CLIENT_SPEC", rawRepSpec);

            SpecResolver specResolver = new SpecResolver();
            repInfo = specResolver.GetRepInfo(repSpec);

            if (repInfo == null)
                throw new CmException("REP_NOT_FOUND", rawRepSpec);

            return repInfo;
        }
    }
}
