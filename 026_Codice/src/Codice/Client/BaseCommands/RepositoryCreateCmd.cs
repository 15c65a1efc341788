/*
 * Creates one or more repositories on one server from console arguments. Execute rejects bad
 * options and takes the first argument as the server and the second as the first repository name.
 * Every argument after those is read as another name. If there is no second argument, the first
 * one is parsed as a repository spec and split into its server and name. All names are then
 * created, in command-line order, through one RepositoryCmdImpl that shares the command's
 * notifier.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_REPOSITORY_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_REPOSITORY_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_REPOSITORY_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, null, out error))
            {
                // When the option check fails, both the error and the usage text are reported
                // through NotifyError and the command exits with 1.
                notifier.NotifyError(error);
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string server = cla.ReadArgument();
            string repository = cla.ReadArgument();

            SpecGenerator specGenerator;
            // A null second argument means one argument or none was given, so the value now in
            // server is parsed as a whole repository spec instead of as a bare server name.
            if (repository == null)
            {
                specGenerator = new SpecGenerator();
                RepositorySpec repSpec = specGenerator.GenRepositorySpec(
                    false, server);

                // An argument that cannot be parsed as a spec reports only the usage text, not a
                // parse error, and returns 1.
                if (repSpec == null)
                {
                    notifier.NotifyError(GetUsage(cla));
                    return 1;
                }

                server = repSpec.Server;
                repository = repSpec.Name;
            }

            // The first name goes in first so that creation follows the order of the arguments on
            // the command line.
            List<string> repositories = new List<string>();
            repositories.Add(repository);
            repositories.AddRange(ReadRepositories(cla));

            return TryCreateRepositories(notifier, server, repositories);
        }

        /// <summary>
        /// Drains every remaining positional argument until ReadArgument returns null, and returns
        /// an empty list when none are left.
        /// </summary>
        static List<string> ReadRepositories(CommandLineArguments cla)
        {
            List<string> repsNames = new List<string>();
            string repositoryName = cla.ReadArgument();

            while (repositoryName != null)
            {
                repsNames.Add(repositoryName);
                repositoryName = cla.ReadArgument();
            }

            return repsNames;
        }

        /// <summary>
        /// Creation stops at the first exception. Repositories already created stay created, later
        /// names are never tried, and only the exception message is reported before returning 1.
        /// </summary>
        static int TryCreateRepositories(
            ICmdNotifier cmdNotifier,
            string server,
            List<string> repositories)
        {
            try
            {
                RepositoryCmdImpl repCmdImpl = new RepositoryCmdImpl(cmdNotifier);

                foreach (string repository in repositories)
                {
                    repCmdImpl.CreateRepository(server, repository);
                }
            }
            catch (System.Exception e)
            {
                cmdNotifier.NotifyError(e.Message);
                return 1;
            }

            return 0;
        }
    }
}
