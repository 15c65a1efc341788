/*
 * Pairs a WorkspaceInfo with its display location and repository spec; an entry built from the
 * info alone gets empty strings, not nulls, for both.
 */
using System;

using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Workspaces
{
    public class WorkspaceGuiEntry
    {
        public readonly WorkspaceInfo Info;
        public readonly string Location;
        public readonly string RepSpec;

        public WorkspaceGuiEntry(WorkspaceInfo info)
        {
            Info = info;
            Location = string.Empty;
            RepSpec = string.Empty;
        }

        public WorkspaceGuiEntry(
            WorkspaceInfo info,
            string location,
            string repSpec)
        {
            Info = info;
            Location = location;
            RepSpec = repSpec;
        }

        public bool MatchesFilter(string filter)
        {
            // Only the client path and the name are searched, ignoring case; location and
            // repository spec are not searched.
            return Info.ClientPath.ContainsInvariantCultureIgnoreCase(filter) ||
                    Info.Name.ContainsInvariantCultureIgnoreCase(filter);
        }

        public static bool AreEqual(WorkspaceGuiEntry x, WorkspaceGuiEntry y)
        {
            // Two nulls count as equal and one null as unequal; otherwise only Info decides, so
            // location and repository spec are ignored.
            if (x == null || y == null)
                return x == y;

            return object.Equals(x.Info, y.Info);
        }
    }
}
