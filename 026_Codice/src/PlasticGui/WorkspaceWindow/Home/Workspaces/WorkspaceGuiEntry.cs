/*
 * Pairs a WorkspaceInfo with the location and repository text shown for it in the workspaces
 * table. It matches filter text against the path or name, ignoring case, and compares entries by
 * their WorkspaceInfo alone.
 */
using System;

using Codice.CM.Common;


namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceGuiEntry
    {
        public readonly WorkspaceInfo Info;
        public readonly string Location;
        public readonly string RepSpec;

        /// <summary>
        /// Location and RepSpec default to empty strings rather than null, so column text is never
        /// null.
        /// </summary>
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
            if (Info.ClientPath.ContainsInvariantCultureIgnoreCase(filter))
                return true;

            return Info.Name.ContainsInvariantCultureIgnoreCase(filter);
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise only Info counts, and Location and
        /// RepSpec are ignored.
        /// </summary>
        public static bool AreEqual(WorkspaceGuiEntry x, WorkspaceGuiEntry y)
        {
            if(x == null || y == null)
                return ReferenceEquals(x, y);

            return object.Equals(x.Info, y.Info);
        }
    }
}
