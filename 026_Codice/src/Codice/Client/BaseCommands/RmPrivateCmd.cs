/*
 * Console command that removes private items. It accepts only a fixed set of options, reads every
 * remaining argument as a path, and passes the paths and parsed flags to RmPrivateCmdImpl. Exit
 * code 1 means a bad option or no paths; otherwise the implementation's result is returned.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class RmPrivateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REMOVE_PRIVATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REMOVE_PRIVATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REMOVE_PRIVATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            //check if specific options were used
            string[] validOptions = new string[] {
                "-R", "-r", "--recursive", "--dry-run", "--verbose", "--ignored" };

            string optionCorrect;
            // optionCorrect receives the message reported when an option outside the accepted list
            // appears.
            if (!CheckCommandOptions.Check(cla, validOptions, out optionCorrect))
            {
                notifier.NotifyError(optionCorrect);
                return 1;
            }

            //read paths to remove
            List<string> itemPaths = new List<string>();
            string itemPath;

            while ((itemPath = cla.ReadArgument()) != null)
            {
                itemPaths.Add(itemPath);
            }

            // With no paths the command prints the usage text and does not act on any default
            // location.
            if (itemPaths.Count == 0)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }
            
            RmPrivateCmdImpl cmd = new RmPrivateCmdImpl(notifier);
            return cmd.RemovePrivateFiles(itemPaths.ToArray(), GetOptions(cla));
        }

        private static RmPrivateCmdImpl.Options GetOptions(CommandLineArguments cla)
        {
            // Each flag is true when its option appears on the command line; Recursive is read
            // through cla.IsRecursive.
            return new RmPrivateCmdImpl.Options
                       {
                           Recursive = cla.IsRecursive(),
                           DryRun = cla["--dry-run"] != null,
                           Verbose = cla["--verbose"] != null,
                           DeleteIgnored = cla["--ignored"] != null,
                       };
        }
   }
}
