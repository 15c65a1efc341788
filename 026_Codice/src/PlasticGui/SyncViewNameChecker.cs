/*
 * Picks an unused sync view name by appending a counter in parentheses, starting at 2, to the
 * proposed name until no existing view matches. Example: with "Main" and "Main (2)" taken, the
 * result is "Main (3)"; with no clash the name comes back unchanged.
 */
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Sync;

namespace PlasticGui
{
    internal static class SyncViewNameChecker
    {
        internal static string GetNonExistingSyncViewName(
            string proposedSyncViewName,
            List<SyncView> existingSyncViews)
        {
            string result = proposedSyncViewName;

            int count = 2;

            while (SyncViewExist(result, existingSyncViews))
            {
                result = proposedSyncViewName + " (" + count.ToString() + ")";

                ++count;
            }

            return result;
        }

        static bool SyncViewExist(
            string syncViewName,
            List<SyncView> existingSyncViews)
        {
            foreach (SyncView syncView in existingSyncViews)
            {
                // Names match only by exact, case-sensitive string equality.
                if (syncView.Name == syncViewName)
                    return true;
            }

            return false;
        }
    }
}
