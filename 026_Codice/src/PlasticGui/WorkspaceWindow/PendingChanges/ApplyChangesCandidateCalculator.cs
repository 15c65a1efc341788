/*
 * Returns, in the order of allChanges, the local changes that are not in selectedChanges.
 * Membership uses List.Contains on ChangeInfo. Empty inputs give an empty list.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    internal static class ApplyChangesCandidateCalculator
    {
        internal static List<ChangeInfo> GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges,
            List<ChangeInfo> allChanges)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            foreach (ChangeInfo change in allChanges)
            {
                if (!ChangeInfoType.IsLocalChange(change))
                    continue;

                if (selectedChanges.Contains(change))
                    continue;

                result.Add(change);
            }

            return result;
        }
    }
}
