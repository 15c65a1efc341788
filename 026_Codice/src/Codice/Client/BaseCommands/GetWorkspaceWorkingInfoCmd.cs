/*
 * A console command that reports what a workspace is working on. Execute accepts only the
 * machine-readable option plus an optional workspace path. It resolves the workspace and lets
 * WorkspaceConfigurationCalculator work out the repository, the working mode code and the working
 * object. These are emitted as one line shaped mode object@repository, with the code, object and
 * repository also passed separately.
 */
using System;
using System.Collections.Generic;

using Codice.Utils;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands
{
    public class GetWorkspaceWorkingInfoCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_GETWORKSPACEINFO");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_GETWORKSPACEINFO");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_GETWORKSPACEINFO");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier cmdNotifier = this;
            List<string> acceptedArguments = new List<string>();
            KnownCommandOptions.MachineReadable.Add(acceptedArguments);

            string error;
            // Any option outside the accepted list fails the check, and the command ends with exit
            // code 1.
            if (!CheckCommandOptions.Check(
                    cla, acceptedArguments, out error))
            {
                cmdNotifier.NotifyError(error);
                return 1;
            }

            ReadMachineReadableOptions(cla);

            string wkPath = cla.ReadArgument();
            // When no path argument is given, the current directory is used.
            if (string.IsNullOrEmpty(wkPath))
            {
                wkPath = CurrentDirectory.Get();
            }

            var wkInfo = GetWorkspaceFromPath(wkPath);

            var calculator = new WorkspaceConfigurationCalculator();
            calculator.Calculate(wkInfo, mbMachineReadable);

            string repository = GetFullRepositorySpec(calculator.GetRepository());
            string workingModeCode = calculator.GetWorkingModeCode();
            // The calculator yields a mode code, which is turned into the readable mode string
            // used in the printed line.
            string workingMode = WorkingModeCode.GetWorkingModeString(workingModeCode);
            string workingObject = calculator.GetWorkingObject();

            cmdNotifier.NotifyRawMessage(
                string.Format("{0} {1}@{2}",
                    workingMode,
                    workingObject,
                    repository),
                workingModeCode,
                workingObject,
                repository);

            // Exit code 0 is returned once the line has been sent to the notifier.
            return 0;
        }

        static string GetFullRepositorySpec(string repository)
        {
            // A spec that already contains @ is returned unchanged. Otherwise the configured
            // workspace server is appended, so a repository named code becomes code@ followed by
            // that server.
            if (repository.IndexOf("@") > -1)
            {
                return repository;
            }
            return string.Format("{0}@{1}",
                repository,
                Codice.Client.Common.ClientConfig.Get().GetWorkspaceServer());
        }
    }
}
