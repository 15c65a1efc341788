/*
 * Implements the shelve console command. It validates the options, then hands the work to one of
 * three shelveset commands: delete when --delete names a shelveset, apply when --apply does, and
 * create otherwise. Before each delegate command runs, this command copies its console printer and
 * reader into it, so output and prompts go through the same console.
 */
using System.Collections.Generic;
using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class ShelveCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_SHELVE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_SHELVE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_SHELVE");
        }

        public override int Execute(Codice.Client.Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string errMsg;
            if (!CheckCommandOptions.Check(cla, GetOptions(), out errMsg))
            {
                notifier.NotifyError(errMsg);
                return 1;
            }

            // --delete is checked before --apply, so when both are given only the delete runs. An
            // empty value counts as absent.
            string shelveset = cla["--delete"];
            if (!string.IsNullOrEmpty(shelveset))
            {
                var delCmd = new ShelvesetDeleteCmd();
                delCmd.CopyConsolePrinter(this);
                delCmd.CopyConsoleReader(this);

                return delCmd.DeleteShelveset(shelveset);
            }

            shelveset = cla["--apply"];
            if (!string.IsNullOrEmpty(shelveset))
            {
                var applyCmd = new ShelvesetApplyCmd();
                applyCmd.CopyConsolePrinter(this);
                applyCmd.CopyConsoleReader(this);

                return applyCmd.ApplyShelveset(shelveset, cla);
            }

            // Creation is the fallback when neither --delete nor --apply has a value. It receives
            // the whole argument list and reads --preview, --summaryformat and the merged option
            // groups itself.
            var createCmd = new ShelvesetCreateCmd();
            createCmd.CopyConsolePrinter(this);
            createCmd.CopyConsoleReader(this);

            return createCmd.CreateShelveset(cla);
        }

        static List<string> GetOptions()
        {
            var result = new List<string>
            {
                "--delete",
                "--apply",
                "--preview",
                "--summaryformat"
            };

            // These shared option groups add their flags to the list that Execute passes to
            // CheckCommandOptions.Check.
            KnownCommandOptions.MergeEncoding.Add(result);
            KnownCommandOptions.MergeComparison.Add(result);
            KnownCommandOptions.ApplyLocalChanges.Add(result);
            return result;
        }
    }
}
