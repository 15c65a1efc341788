/*
 * Lists the changelists that changes can be moved to: the workspace's user-defined changelists
 * plus "Default", minus any changelist in the involved list. A null involved list excludes
 * nothing.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class GetTargetChangelists
    {
        public static List<string> ForInvolvedChangelists(
            WorkspaceInfo wkInfo,
            List<ChangeListInfo> involvedChangelists)
        {
            List<string> userDefinedChangelists =
                new ChangelistManagementCmdImpl(null).
                GetUserDefinedChangeLists(wkInfo);

            // "Default" is appended last, so it follows the user-defined names, and it is dropped
            // like any other name when involved. User-defined A and B with B involved gives A,
            // Default.
            userDefinedChangelists.Add("Default");

            var result = new List<string>();

            foreach (string currentChangelist in userDefinedChangelists)
            {
                if (involvedChangelists != null &&
                    InvolvedEquals(involvedChangelists, currentChangelist))
                        continue;

                result.Add(currentChangelist);
            }

            return result;
        }

        static bool InvolvedEquals(
            List<ChangeListInfo> involvedChangelists,
            string changelistName)
        {
            foreach (ChangeListInfo changelist in involvedChangelists)
            {
                // string.Equals here is an exact ordinal, case-sensitive match.
                if (changelist.Name.Equals(changelistName))
                    return true;
            }

            return false;
        }
    }
}
