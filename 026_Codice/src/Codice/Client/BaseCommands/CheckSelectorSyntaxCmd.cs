/*
 * Parses a workspace selector and can print the workspace configuration it describes. The selector
 * text comes from the file named by --file, or otherwise from standard input. Execute validates
 * the options, reads the text, rejects any extra positional argument and then passes the text to
 * SelectorManager.ParseSelector. With --spec, PrintWorkspaceSelectorSpec derives a working mode,
 * working object and repository from the parsed selector and prints them as one line.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.Utils;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands
{
    public class CheckSelectorSyntaxCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_DESCRIPTION_CHECKSELECTORSYNTAX");
        }
        protected override string DoGetUsage()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_USAGE_CHECKSELECTORSYNTAX");
        }
        protected override string DoGetHelp()
        {
            return Codice.CM.Common.CmHelpLocalization.GetString("CMD_HELP_CHECKSELECTORSYNTAX");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            // check op
            List<string> expectedOptions = new List<string> {
                    "--file",
                        "--spec" };

            // ReadMachineReadableOptions runs before mbMachineReadable is read further down, where
            // it is passed to PrintWorkspaceSelectorSpec.
            KnownCommandOptions.MachineReadable.Add(expectedOptions);

            string message;
            if (!CheckCommandOptions.Check(cla, expectedOptions, out message))
            {
                notifier.NotifyError(message);
                return 1;
            }

            ReadMachineReadableOptions(cla);

            string selector;

            if (cla["--file"] != null)
            {
                selector = SelectorBuilder.GetSelectorFromFile(
                    cla["--file"]);
            }
            else
            {
                // Without --file, standard input is read to its end, so the command waits until
                // the input stream is closed.
                using (Stream stream = Console.OpenStandardInput())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        selector = reader.ReadToEnd();
                    }
                }
            }

            // The positional-argument check comes after the selector is read, so standard input is
            // already consumed even when the call is then rejected.
            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // Nothing here catches a failure from ParseSelector, so any exception leaves Execute
            // to its caller.
            WorkspaceSelector wkSelector = SelectorManager.ParseSelector(selector);

            if (cla["--spec"] != null)
                PrintWorkspaceSelectorSpec(notifier, wkSelector, mbMachineReadable);

            return 0;
        }

        static void PrintWorkspaceSelectorSpec(
            ICmdNotifier notifier, WorkspaceSelector selector, bool machineReadable)
        {
            WorkspaceConfigurationCalculator calculator = new WorkspaceConfigurationCalculator();
            calculator.CalculateFromSelector(selector, machineReadable);
            string repository = GetFullRepositorySpec(calculator.GetRepository());
            string workingModeCode = calculator.GetWorkingModeCode();
            string workingModeString = WorkingModeCode.GetWorkingModeString(workingModeCode);
            string workingObject = calculator.GetWorkingObject();

            // The line reads "<mode string> <object>@<repository>". For example, object "/main"
            // and repository "code@host:8087" give "<mode string> /main@code@host:8087". The mode
            // code, object and repository are also passed as separate values.
            notifier.NotifyRawMessage(
                    string.Format("{0} {1}@{2}", workingModeString, workingObject, repository),
                    workingModeCode, workingObject, repository);
        }

        /// <summary>
        /// A repository that already contains "@" is taken as fully qualified. Otherwise the
        /// workspace server from client config is appended, so "code" becomes "code@&lt;workspace
        /// server&gt;".
        /// </summary>
        static string GetFullRepositorySpec(string repository)
        {
            if (repository.IndexOf("@") > -1)
                return repository;

            return string.Format("{0}@{1}", repository, ClientConfig.Get().GetWorkspaceServer());
        }
    }
}
