/*
 * Console command that reads a mode word and a repository name from the command line, resolves the
 * repository and passes the work to BrExCmdImpl. With no mode it requests the branch explorer data
 * set. With "tree" it builds the explorer tree for the workspace and writes it to --outputfile.
 * Any other mode reads a tree from --tree and writes its layout to --outputfile. The workspace is
 * resolved only on the tree and layout paths.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class BrExCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return "Get BrEx data for the current workspace repository";
        }

        protected override string DoGetUsage()
        {
            return "";
        }

        protected override string DoGetHelp()
        {
            return "";
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] optionsToCheck = new string[] { "tree", "layout", "--tree", "--outputfile", "--wk" };
            string errorMessage;
            // If the option check fails, the command reports the error and the usage text and
            // returns 1 before any repository is resolved.
            if (!CheckCommandOptions.Check(cla, optionsToCheck, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                notifier.NotifyError(GetUsage(cla));

                return 1;
            }

            // The first positional argument selects the mode and the second names the repository.
            string arg0 = cla.ReadArgument();
            string repName = cla.ReadArgument();

            SpecGenerator specGen = new SpecGenerator();
            RepositorySpec repSpec = specGen.GenRepositorySpec(
                false, repName);

            RepositoryInfo repInfo = new SpecResolver(
                BaseConsoleCmd.GetCurrentRepository()).GetRepInfo(repSpec);

            // A null RepositoryInfo means the spec did not resolve, and the exception raised
            // carries the current directory.
            if (repInfo == null)
            {
                throw new CmException("ISNOT_WK", CurrentDirectory.Get());
            }

            BrExCmdImpl implementation = new BrExCmdImpl(notifier);

            // A null or empty mode returns 0 right after the data set call, before any workspace
            // lookup.
            if (string.IsNullOrEmpty(arg0))
            {
                implementation.GetExplorerDataSet(repInfo);
                return 0;
            }

            string wkPath = GetWorkspacePath(cla);
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(wkPath, true);

            string outputfile = cla["--outputfile"];
            // Only the exact string "tree" takes this path; "layout" and any other non-empty word
            // fall through to the layout branch below.
            if (arg0 == "tree")
            {
                implementation.GetExplorerTree(
                    wkInfo, repInfo, outputfile);
                return 0;
            }

            // The --tree file is read with the same serializer and format that the tree mode uses
            // to write its output.
            string treefile = cla["--tree"];
            implementation.GetLayoutFromExplorerTree(
                repInfo, treefile, outputfile);
            return 0;
        }
    }
}
