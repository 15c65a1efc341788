/*
 * Console command that lists private items under a directory, using the current directory when no
 * path is given. It accepts only the recursion options and --exclusions, requires the path to be
 * an existing directory, and hands the search to FindPrivateCmdImpl.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class FindPrivateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_FINDPRIVATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_FINDPRIVATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_FINDPRIVATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] availableOpts = new string[]
            {
                "-R",
                "-r",
                "--recursive",
                "--exclusions",
            };

            string error;

            // An option error reports only the error text here, not the usage.
            if (!CheckCommandOptions.Check(cla, availableOpts, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string path = cla.ReadArgument();

            if (path == null)
                path = CurrentDirectory.Get();

            path = Platform.GetPath(path);

            // A path naming a file rather than a directory also fails here, and it raises an
            // exception instead of returning an exit code.
            if (!Directory.Exists(path))
                throw new CmException(
                    "CMD_GENERIC_ITEMDOESNOTEXIST",
                    path);

            FindPrivateCmdImpl c = new FindPrivateCmdImpl(notifier);
            // Recursion comes from cla.IsRecursive(), and --exclusions is passed as a presence
            // test.
            c.FindPrivate(
                path,
                cla.IsRecursive(),
                cla["--exclusions"] != null,
                true);
            return 0;
        }
    }
}
