/*
 * Maps the resolution the user chose for a directory conflict to its localized label.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class GetDirectoryConflictResolutionString
    {
        public static string Get(
            DirectoryConflict conflict,
            Dictionary<DirectoryConflict, DirectoryConflictResolveActions> conflictsResolution)
        {
            DirectoryConflictResolveActions action;
            // A conflict with no chosen resolution gets an empty label, not an error.
            if (!conflictsResolution.TryGetValue(conflict, out action))
                return string.Empty;

            switch (action)
            {
                case DirectoryConflictResolveActions.KeepDestination:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.KeepDstChanges);
                case DirectoryConflictResolveActions.KeepSource:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.KeepSrcChanges);
                case DirectoryConflictResolveActions.Rename:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.RenameOnDst);
            }

            // Actions other than the three handled above also give an empty label.
            return string.Empty;
        }
    }
}
