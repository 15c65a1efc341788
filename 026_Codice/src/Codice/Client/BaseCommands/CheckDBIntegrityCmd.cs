/*
 * Runs a database integrity check from the command line, either over a whole repository server or
 * over a single repository. Execute rejects any option, reads an optional repository spec and
 * hands it to DoExecute, which chooses the target. With no spec the default server from client
 * config is checked. A spec that parses as a repository-server spec checks that server, and any
 * other spec is resolved as one repository. The server-level check prints the server database's
 * own errors and then runs the per-repository check for each repository the handler lists.
 * PrintErrors formats every result the same way.
 */
using System.Collections;
using System.Data;
using System.Security.Cryptography;
using System.Text;

using Codice.Client.BaseCommands.Triggers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Replication;
using Codice.Utils;
using Codice.LogWrapper;
using Codice.CM.Interfaces;
using System.Collections.Generic;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands
{
    public class CheckDBIntegrityCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKDB");
        }

        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_USAGE_CHECKDB");
        }

        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString ("CMD_HELP_CHECKDB");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // check op
            string message;
            // Passing null as the expected options leaves the allowed list empty, so any option at
            // all fails the check and the help text is printed.
            if (!CheckCommandOptions.Check(cla, null, out message))
            {
                notifier.NotifyError(message);
                notifier.NotifyError(GetHelp(cla));
                return 1;
            }

            // The repository spec is optional; DoExecute treats null as "check the default
            // server".
            string repSpec = cla.ReadArgument();

            if (DoExecute(BuildBaseCommands (), repSpec, notifier))
                return 0;
            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        static bool DoExecute(IBaseCommands baseCommands, string repSpec, ICmdNotifier notifier)
        {
            if (repSpec == null)
            {
                CheckDbIntegrity(notifier,
                    ClientConfig.Get().GetDefaultServer());
                return true;
            }
            // The spec is first tried as a repository-server spec. A non-null result means the
            // argument named a server rather than a single repository.
            SpecGenerator sg = new SpecGenerator();
            RepositoryServerSpec repServerSpec =
                sg.GenRepositoryServerSpec(true, repSpec);
            if (repServerSpec != null)
            {
                CheckDbIntegrity(notifier, repServerSpec.Server);
                return true;
            }
            // Only the single-repository path prints the "proceed" message here; the server path
            // prints it inside the string overload of CheckDbIntegrity.
            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageProceedCheckdb));
            RepositoryInfo repInfo = baseCommands.GetRepositoryInfo(repSpec);
            CheckDbIntegrity(notifier, repInfo,
                CmConnection.Get().GetRepositoryHandler(repInfo.Server));
            return true;
        }

        static void CheckDbIntegrity(ICmdNotifier notifier, string repServer)
        {
            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdMessageProceedCheckdb));
            IRepositoryHandler repHandler =
                CmConnection.Get().GetRepositoryHandler(repServer);
            // Server-level errors are reported first. The loop below then reuses this same handler
            // instance for every repository on that server.
            IList errors = repHandler.CheckRepositoryServerDB();
            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdRepServerResultCheckdb,
                repServer));
            PrintErrors(notifier, errors);
            foreach (RepositoryInfo repInfo in repHandler.GetRepositoryList())
                CheckDbIntegrity(notifier, repInfo, repHandler);
        }

        /// <summary>
        /// Checks one repository by its Id and prints its errors under a heading built from its
        /// repository spec.
        /// </summary>
        static void CheckDbIntegrity(ICmdNotifier notifier,
            RepositoryInfo repInfo, IRepositoryHandler repHandler)
        {
            IList errors = repHandler.CheckRepositoryDB (repInfo.Id);
            notifier.NotifyMessage(
                BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CmdRepoResultCheckdb,
                repInfo.GetRepSpec().ToString()));
            PrintErrors (notifier, errors);
        }

        /// <summary>
        /// Each error is sent as a separate error notification, indented by two spaces. A null or
        /// empty list prints one indented "no errors" message instead. Every entry is cast to
        /// string by the foreach.
        /// </summary>
        static void PrintErrors(ICmdNotifier notifier, IList errors)
        {
            if (errors == null || errors.Count == 0)
                notifier.NotifyMessage("  " +
                    BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.NoErrorsDetected));
            else
                foreach (string errMsg in errors)
                    notifier.NotifyError("  " + errMsg);
        }
    }
}
