using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// cm revisiontree
    /// </summary>
    public class RevisionTreeCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_REVISION_TREE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_REVISION_TREE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_REVISION_TREE");
        }

        /// <summary>
        /// Perform the RevisionTree operation
        /// </summary>
        /// <param name="cla">Command-line options</param>
        public override int Execute(CommandLineArguments cla)
        {
            // Kept only so the command still exists. It reports the removal and exits with success
            // code 0.
            NotifyMessage("The revision tree is not available anymore.");

            return 0;
        }

        /// <summary>
        /// Creates a new instance of the RevisionTreeCmd class
        /// </summary>
        public RevisionTreeCmd()
        {
        }
    }
}
