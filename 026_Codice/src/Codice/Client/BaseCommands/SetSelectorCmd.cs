/*
 * Implements the console command that sets a new selector on a workspace and then updates it.
 * Execute checks the options and resolves the workspace from the single optional argument or the
 * current directory. It takes the selector from --file or from the selector editor, and builds the
 * pending-changes questioners and shelve operations from the interactive-skip options. It then
 * calls SetSelectorAndUpdate on the base commands, either on a waiter with a progress line or
 * directly. The exit code is 1 for an option error, no workspace, an empty selector or update
 * errors, and 0 otherwise.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class SetSelectorCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SETSELECTOR");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SETSELECTOR");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SETSELECTOR");
        }

        /// <summary>
        /// Accepted options are --file plus the Update, MachineReadable and SkipInterative groups;
        /// anything else fails the check in Execute.
        /// </summary>
        static List<string> GetOptions()
        {
            List<string> options = new List<string>()
                {
                    "--file"
                };

            KnownCommandOptions.Update.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);
            KnownCommandOptions.SkipInterative.Add(options);
            return options;
        }

        public override int Execute(CommandLineArguments cla)
        {
            Codice.Client.Commands.ICmdNotifier notifier = this;

            string error;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // Machine-readable output uses the same separators as the update command.
            SetMachineReadableSeparators(
                UpdateWorkspaceCmd.START_SEPARATOR,
                UpdateWorkspaceCmd.FIELD_SEPARATOR,
                UpdateWorkspaceCmd.END_SEPARATOR);

            ReadMachineReadableOptions(cla);

            string selector = null;

            string wkPath = CurrentDirectory.Get();

            // The first positional argument is read before --file is looked at; it becomes the
            // workspace path only when exactly one argument was read.
            string firstArg = cla.ReadArgument();

            if (cla["--file"] != null)
            {
                selector = SelectorBuilder.GetSelectorFromFile(
                    cla["--file"]);
            }

            if (cla.ArgumentReadCount() == 1)
            {
                wkPath = firstArg;
            }

            UpdateFlags updFlags = UpdateFlagsReader.GetUpdateFlagsFromArguments(
                cla);

            // AvoidCheckChanged is added to whatever update flags the arguments produced.
            updFlags |= UpdateFlags.AvoidCheckChanged;

            IWorkspaceHandler workspaceHandler =
                CmConnection.Get().GetWorkspaceHandler();

            WorkspaceInfo wkInfo = GetWorkspaceFromArgument(
                workspaceHandler, wkPath);

            // A path that does not resolve to a workspace ends the command with exit code 1.
            if (wkInfo == null)
            {
                return 1;
            }

            // Without --file the selector comes from SelectorEditor for this workspace; a null or
            // empty result means nothing gets set.
            if (selector == null)
            {
                SelectorEditor selectorEditor = new SelectorEditor(this);
                selector = selectorEditor.EditSelector(wkInfo);
            }

            if (string.IsNullOrEmpty(selector))
            {
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MessageSelectorNotSet));

                return 1;
            }

            bool bIgnorePendingChangesWarning =
                KnownCommandOptions.SkipInterative.IsIgnorePendingChangesWarningSet(cla);

            bool bIgnoreQuestion =
                KnownCommandOptions.SkipInterative.IsIgnoreQuestionsSet(cla);

            // Ignoring the pending-changes warning makes the continue questioner skip its prompt
            // even when other questions are still asked; the shelve questioner follows only the
            // ignore-questions option.
            CliContinueWithPendingQuestioner questioner =
                new CliContinueWithPendingQuestioner(
                    GetConsolePrinter(),
                    GetConsoleReader(),
                    bIgnorePendingChangesWarning ? true : bIgnoreQuestion);

            CliShelvePendingChangesQuestioner shelveQuestioner =
                new CliShelvePendingChangesQuestioner(
                    GetConsolePrinter(),
                    GetConsoleReader(),
                    bIgnoreQuestion);

            CliShelveBeforeSwitchOperations shelveOperations =
                new CliShelveBeforeSwitchOperations(notifier);

            IBaseCommands baseCommands = BuildBaseCommands();

            // Detailed progress is used when --forcedetailedprogress is given or output is not
            // redirected; otherwise the plain call runs with no update notifier.
            if (cla["--forcedetailedprogress"] != null || !IsOutputRedirected)
            {
                IUpdateResult updResult =
                    SetSelectorAndUpdateWithProgress(
                        notifier, baseCommands, wkInfo, selector, updFlags,
                        questioner, shelveQuestioner, shelveOperations);

                return updResult.HasErrors() ? 1 : 0;
            }

            IUpdateResult nonVerboseUpdResult =
                baseCommands.SetSelectorAndUpdate(
                    wkInfo, selector, updFlags, questioner,
                    shelveQuestioner, shelveOperations, null, null);

            return nonVerboseUpdResult.HasErrors() ? 1 : 0;
        }

        /// <summary>
        /// Gives the waiter three delegates. The first runs SetSelectorAndUpdate with an
        /// UpdateNotifier that gathers progress. The second writes the final progress line and
        /// rethrows any exception the waiter captured. The third rewrites the current progress
        /// line.
        /// </summary>
        static IUpdateResult SetSelectorAndUpdateWithProgress(
            ICmdNotifier notifier,
            IBaseCommands baseCommands,
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updFlags,
            CliContinueWithPendingQuestioner questioner,
            CliShelvePendingChangesQuestioner shelveQuestioner,
            CliShelveBeforeSwitchOperations shelveOperations)
        {
            IUpdateResult result = null;
            UpdateNotifier updateNotifier = new UpdateNotifier();

            CmThreadWaiter waiter = new CmThreadWaiter();

            waiter.Execute(
                delegate
                {
                    result = baseCommands.SetSelectorAndUpdate(
                        wkInfo, selector, updFlags, questioner,
                        shelveQuestioner, shelveOperations, null, updateNotifier);
                },
                delegate
                {
                    string progress = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    // The leading carriage return overwrites the progress line in place, and the
                    // following message ends that line.
                    notifier.NotifyMessageWrite("\r" + progress);
                    notifier.NotifyMessage("\r");

                    // An exception captured by the waiter is rethrown here, so the command fails
                    // with it instead of returning a result.
                    if (waiter.Exception != null)
                        throw waiter.Exception;
                },
                delegate
                {
                    string progress = UpdateProgressBuilder.GetProgress(
                        wkInfo.ClientPath, updateNotifier);

                    // Nothing is written while the notifier has no progress to show.
                    if (string.IsNullOrEmpty(progress))
                        return;

                    notifier.NotifyMessageWrite("\r" + progress);
                });

            return result;
        }
    }
}
