/*
 * Handles the linktask command. It checks the options, reads two required positional arguments
 * and, unless a listing option is given, reads any further arguments as destinations. It then
 * requires the current directory to be inside a workspace and hands the work to LinkTaskCmdImpl,
 * which lists tasks, lists changesets, links or unlinks. Listing results are printed one per line
 * through the command's notifier.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class LinkTaskCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LINKTASK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LINKTASK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LINKTASK");
        }

        public override int Execute(CommandLineArguments cla)
        {
            Commands.ICmdNotifier notifier = this;

            string[] options = { "--remove", "--tasklist", "--changesetlist" };

            string errorMessage;
            if (!CheckCommandOptions.Check(cla, options, out errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return 1;
            }

            bool isRemovePresent = (cla["--remove"] != null);
            bool isTaskListPresent = (cla["--tasklist"] != null);
            bool isChangesetListPresent = (cla["--changesetlist"] != null);

            string anArg1 = string.Empty;
            string anArg2 = string.Empty;
            List<string> aDestinations = new List<string>();

            // The first two arguments are both required, and a missing one prints usage and
            // returns 1. Only null is rejected here, so an empty argument is passed through.
            anArg1 = cla.ReadArgument();
            if (anArg1 == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            anArg2 = cla.ReadArgument();
            if (anArg2 == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // With --tasklist or --changesetlist the remaining arguments are left unread, since
            // only linking and unlinking use destinations.
            if (!(isChangesetListPresent || isTaskListPresent))
            {
                string aDestination;
                while ((aDestination = cla.ReadArgument()) != null)
                {
                    aDestinations.Add(aDestination);
                }
            }

            string currentPath = Platform.GetPath(CurrentDirectory.Get());
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            // The repository is found from the current directory's path. A null result means the
            // directory is not in a workspace, and the command throws instead of returning an exit
            // code.
            RepositoryInfo repInfo = treeHandler.GetRepositoryFromPath(currentPath);

            if (repInfo == null)
            {
                throw new CmException("ISNOT_WK", currentPath);
            }

            LinkTaskCmdImpl linkTaskCmdImpl = new LinkTaskCmdImpl(notifier);

            RepositoryInfo currentRepInfo = BaseConsoleCmd.GetCurrentRepository();
            WorkspaceInfo anInfo = GetCurrentWorkspace(false);

            // --tasklist takes precedence over --changesetlist, and either one causes --remove to
            // be ignored.
            if (isTaskListPresent)
            {
                IList aTaskList = linkTaskCmdImpl.GetTaskList(anInfo, currentRepInfo, anArg1, anArg2);
                foreach (string aTaskLine in aTaskList)
                {
                    notifier.NotifyMessage(aTaskLine);
                }
            }
            else if (isChangesetListPresent)
            {
                // The changeset listing uses the repository resolved from the path, while the task
                // listing and the link operations use the current repository.
                IList aChangesetList = linkTaskCmdImpl.GetChangesetList(anInfo, repInfo, anArg1, anArg2);
                SpecGenerator specGenerator = new SpecGenerator();
                foreach (ChangesetInfo aChangesetInfo in aChangesetList)
                {
                    // Each changeset is printed as an object spec built for the path repository's
                    // server and the current workspace.
                    notifier.NotifyMessage(
                        specGenerator.GetSpecFromObjectInfo(aChangesetInfo, repInfo.Server, anInfo));
                }
            }
            else
            {
                // Without --remove the task is linked to the collected destinations; with it, the
                // same arguments are unlinked. Both calls receive the two positional arguments in
                // the same slots.
                if (!isRemovePresent)
                {
                    linkTaskCmdImpl.LinkTask(
                        GlobalConfig.Instance, anInfo, currentRepInfo,
                        anArg1, aDestinations, anArg2, true);
                }
                else
                {
                    linkTaskCmdImpl.UnlinkTask(
                        anInfo, currentRepInfo,
                        anArg1, aDestinations, anArg2, true);
                }
            }

            return 0;
        }
    }
}
