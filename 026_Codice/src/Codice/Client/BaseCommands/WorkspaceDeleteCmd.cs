/*
 * Console command that deletes one workspace, given as a spec, a path or the current directory. It
 * checks the options, resolves the argument to a WorkspaceInfo and asks for confirmation where
 * needed. It then deletes through the workspace handler and reports the name. It returns 1 on an
 * error and 0 on success or when the user declines.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceDeleteCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_WORKSPACE_DELETE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_WORKSPACE_DELETE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_WORKSPACE_DELETE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string error;
            // Only --keepmetadata and --force are accepted. Any other option is reported and exits
            // with 1.
            if (!CheckCommandOptions.Check(cla,
                new string[] { "--keepmetadata", "--force" }, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            bool bOptionKeepMetadata = cla["--keepmetadata"] != null;
            bool bOptionForce = cla["--force"] != null;

            UserAnswer userAnswer = new UserAnswer(GetConsolePrinter(), GetConsoleReader());

            WorkspaceInfo wkInfo = null;

            string wkNameOrPath = cla.ReadArgument();

            if (string.IsNullOrEmpty(wkNameOrPath))
            {
                // Without --force, the user must confirm using the current directory. A "no" exits
                // with 0 and deletes nothing.
                if (!bOptionForce)
                    if (!UseCurrentDirectory(userAnswer))
                        return 0;

                wkNameOrPath = CurrentDirectory.Get();
            }

            // More than one argument is a usage error.
            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            try
            {
                IWorkspaceHandler wkHandler =
                    CmConnection.Get().GetWorkspaceHandler();

                // Resolution order: a "wk:" spec, then a path equal to a workspace's root, then
                // text containing "@" treated as a spec. A subdirectory of a workspace does not
                // match the ClientPath test. A plain name without "@" is left unresolved.
                if (wkNameOrPath.StartsWith("wk:"))
                {
                    wkInfo = GetWorkspaceFromSpec(wkHandler, wkNameOrPath);
                }
                else
                {
                    WorkspaceInfo workspaceInfo = wkHandler.GetWorkspaceFromPath(
                        Platform.GetPath(wkNameOrPath));

                    if (workspaceInfo != null &&
                        workspaceInfo.ClientPath == Platform.GetPath(wkNameOrPath))
                    {
                        wkInfo = workspaceInfo;
                    }
                    else if (wkNameOrPath.IndexOf("@") != -1)
                    {
                        wkNameOrPath = "wk:" + wkNameOrPath;
                        wkInfo = GetWorkspaceFromSpec(wkHandler, wkNameOrPath);
                    }
                }

                if (wkInfo == null)
                    throw new CmException("WK_DOESNT_EXIST", wkNameOrPath);

                // Only dynamic workspaces need a second confirmation, and --force skips it.
                if (wkInfo.IsDynamic)
                {
                    // if user is providing --force flag then skip the confirmation step
                    if (!bOptionForce && !DeleteDynamicWorkspace(userAnswer))
                        return 0;
                }

                // --keepmetadata is passed through to the delete. Only a CmException is turned
                // into exit code 1; other exceptions propagate.
                CmConnection.Get().GetWorkspaceHandler().DeleteWorkspace(wkInfo, bOptionKeepMetadata);
                notifier.NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMesssageDeleteWorkspace,
                        wkInfo.Name));
            }
            catch (CmException ex)
            {
                notifier.NotifyError(ex.Message);
                return 1;
            }

            return 0;
        }

        static bool UseCurrentDirectory(UserAnswer userAnswer)
        {
            // Only an explicit Yes counts as consent.
            UserAnswer.Answer answer = userAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AskDeleteWorkspace));

            return answer == UserAnswer.Answer.Yes;
        }

        static bool DeleteDynamicWorkspace(UserAnswer userAnswer)
        {
            // Only an explicit Yes counts as consent.
            UserAnswer.Answer answer = userAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.AskDeleteDynamicWorkspace));

            return answer == UserAnswer.Answer.Yes;
        }
    }
}
