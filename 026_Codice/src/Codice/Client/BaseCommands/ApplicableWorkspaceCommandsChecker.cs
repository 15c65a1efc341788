/*
 * Checks that a command fits the kind of workspace it targets. It asks the workspace tree handler
 * whether the workspace is a GameUI one, and throws a localized exception when a Standard command
 * targets such a workspace or a Partial command targets any other workspace. Every other
 * combination passes.
 */
using System;

using Codice.Client.Common;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class ApplicableWorkspaceCommandsChecker
    {
        public static void CheckCommand(WorkspaceInfo wkInfo, WorkspaceCommandType type)
        {
            bool isGameUIWorkspace = IsExecutedOnGameUIWorkspace(wkInfo);

            if (isGameUIWorkspace && type == WorkspaceCommandType.Standard)
                throw new Exception(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdCannotBePerformedInPartialWk));

            if (!isGameUIWorkspace && type == WorkspaceCommandType.Partial)
                throw new Exception(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdCannotBePerformedInStandardWk));
        }

        static bool IsExecutedOnGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo);
        }
    }
}
