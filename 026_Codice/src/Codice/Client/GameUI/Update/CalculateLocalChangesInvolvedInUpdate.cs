/*
 * Filters the applied local changes down to those whose item is in the update's involved set,
 * matching on mount id plus item id. An xlink change is matched in its parent mount by the xlink
 * GUID, because the xlink entry lives in the mount that contains it. Other changes use their own
 * mount and revision item id. Null or empty input yields an empty list.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands.Mount;
using Codice.Client.GameUI.Update;

namespace Codice.Client.GameUI.Update
{
    public static class CalculateLocalChangesInvolvedInUpdate
    {
        public static List<ChangeInfo> Calculate(
            List<ChangeInfo> appliedChanges, OutOfDateCalculator.InvolvedChangedItems involvedChangedItems)
        {
            List<ChangeInfo> involvedChanges = new List<ChangeInfo>();

            if (appliedChanges == null || appliedChanges.Count == 0)
                return involvedChanges;

            foreach (ChangeInfo change in appliedChanges)
            {
                MountPointId mountId = change.IsXlink ?
                    change.XlinkParentMount.Id : change.Mount.Id;

                if (involvedChangedItems.Contains(
                    mountId, GetItemId(change)))
                    involvedChanges.Add(change);
            }

            return involvedChanges;
        }

        static object GetItemId(ChangeInfo change)
        {
            return change.IsXlink ?
                change.ClientXLink.GUID :
                change.RevInfo.ItemId;
        }
    }
}
