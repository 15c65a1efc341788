/*
 * Computes the filter context menu for a selection: BuildMenuActions turns the selection's common
 * name, extension and full path into labels and picks an add or remove title for each list, then
 * GetAvailableMenuOperations sets which operations are offered. Operations stay None for an empty
 * selection and, for path selections, when the root is selected.
 */
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class FilterMenuUpdater
    {
        public static FilterMenuActions GetMenuActions(
            SelectedPathsGroupInfo info)
        {
            FilterMenuActions result = BuildMenuActions(info.FilterInfo);

            if (info.SelectedCount > 0)
            {
                // The root keeps its labels but gets no operations.
                if (info.IsRootSelected)
                    return result;

                result.Operations = GetAvailableMenuOperations(
                    info.IsAnyPrivateSelected, info.IsAnyDirectorySelected);
            }

            return result;
        }

        public static FilterMenuActions GetMenuActions(
            SelectedChangesGroupInfo info)
        {
            FilterMenuActions result = BuildMenuActions(info.FilterInfo);

            if (info.SelectedCount > 0)
            {
                result.Operations = GetAvailableMenuOperations(
                    info.IsAnyPrivateSelected, info.IsAnyDirectorySelected);
            }

            return result;
        }

        static FilterMenuActions BuildMenuActions(
            FilesFilterPatternsInfo info)
        {
            // Name and full path fall back to a generic label only when null, while the extension
            // also falls back when empty; otherwise ".cs" shows as "*.cs".
            string filterByName = info.CommonName ?? 
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UsingItemName);

            string filterByExtension = string.IsNullOrEmpty(info.CommonExtension) ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UsingItemExtension) :
                string.Format("*{0}", info.CommonExtension);

            string filterByFullPath = info.CommonFullPath ??
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UsingItemFullPath);

            // Each title becomes a remove action as soon as any selected item is already in that
            // list.
            string ignoredTitle = info.IsAnyIgnoredSelected ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuRemoveFromIgnoreList) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuAddToIgnoreList);

            string cloakedTitle = info.IsAnyCloakedSelected ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuRemoveFromCloakedList) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuAddToCloakedList);

            string hiddenChangesTitle = info.IsAnyHiddenChangedSelected ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuRemoveFromHiddenChangesList) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MenuAddToHiddenChangesList);

            return new FilterMenuActions
            {
                FilterByName = filterByName,
                FilterByExtension = filterByExtension,
                FilterByFullPath = filterByFullPath,
                IgnoredTitle = ignoredTitle,
                CloakedTitle = cloakedTitle,
                HiddenChangesTitle = hiddenChangesTitle
            };
        }

        /// <summary>
        /// Private items can only be ignored; others can be cloaked or have their changes hidden.
        /// The directory variants are added only when no directory is selected, e.g. a private file
        /// gives IgnoreFile and IgnoreDirectory, a private folder only IgnoreFile.
        /// </summary>
        static FilterMenuOperations GetAvailableMenuOperations(
            bool isAnyPrivateSelected, bool isAnyDirectorySelected)
        {
            FilterMenuOperations result = FilterMenuOperations.None;

            if (isAnyPrivateSelected)
            {
                result |= FilterMenuOperations.IgnoreFile;

                if (!isAnyDirectorySelected)
                    result |= FilterMenuOperations.IgnoreDirectory;

                return result;
            }

            // Flags are combined with |=, so several operations can be enabled at once.
            result |= FilterMenuOperations.CloakFile;
            result |= FilterMenuOperations.ShowHiddenChangesFile;

            if (!isAnyDirectorySelected)
            {
                result |= FilterMenuOperations.CloakDirectory;
                result |= FilterMenuOperations.ShowHiddenChangesDirectory;
            }

            return result;
        }
    }
}
