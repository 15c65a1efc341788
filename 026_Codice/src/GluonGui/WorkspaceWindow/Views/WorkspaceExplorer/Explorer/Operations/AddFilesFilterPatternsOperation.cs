/*
 * Builds filter patterns of a given type for the selected workspace items and writes or removes
 * them for the current workspace. It also supplies the labels for the matching context menu
 * entries. Run generates candidate rules from the paths and shows them to the confirmation dialog.
 * If the user confirms, it writes the dialog's rules and refreshes the explorer and checkin views.
 * The label helpers either query the filters held by FilterManager or derive a name, extension or
 * workspace-relative path from a single selection. With several items selected, they fall back to
 * generic localized labels.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class AddFilesFilterPatternsOperation
    {
        public static void Run(
            ViewHost viewHost,
            List<string> paths,
            FilterTypes type,
            FilterActions filterAction,
            FilterOperationType operation,
            WorkspaceInfo wkInfo,
            IConfirmFilterDialog confirmFilterDialog)
        {
            // The generated rules are only a proposal; they are written only after the dialog
            // confirms them, and what is written is what the dialog returns.
            string[] rules = FilterRulesGenerator.GenerateRules(
                paths,
                wkInfo.ClientPath,
                filterAction,
                operation);

            // A cancelled dialog returns before any filter is touched, so nothing is written and
            // no view is refreshed.
            if (!confirmFilterDialog.Confirm(rules))
                return;

            if (operation == FilterOperationType.Add)
            {
                // Writes the rules read back from the dialog after confirmation, not the generated
                // array directly.
                FilterWriter.AddPatterns(
                    confirmFilterDialog.GetRules(),
                    type,
                    FilterMode.CurrentWorkspace,
                    wkInfo);
            }
            else
            {
                // Every operation value other than Add falls into this branch and removes the
                // patterns.
                FilterWriter.RemovePatterns(
                    confirmFilterDialog.GetRules(),
                    type,
                    FilterMode.CurrentWorkspace,
                    wkInfo);
            }

            // Refreshed only after the write so both views are rebuilt against the updated
            // patterns.
            viewHost.RefreshView(ViewType.WorkspaceExplorerView);
            viewHost.RefreshView(ViewType.CheckinView);
        }

        /// <summary>
        /// Returns the add label as soon as one path is not ignored, and the remove label only when
        /// every path already is. An empty array skips the loop and yields the remove label.
        /// </summary>
        public static string GetAddToIgnoredMenuItemText(string[] paths)
        {
            IgnoredFilesFilter filterIgnoredFiles = FilterManager.Get().GetIgnoredFilter();

            foreach (string path in paths)
            {
                if (!filterIgnoredFiles.IsIgnored(path))
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MenuAddToIgnoreList);
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.MenuRemoveFromIgnoreList);
        }

        /// <summary>
        /// Same toggle as the ignored label: one path that is not hidden yet gives the add label;
        /// all already hidden, or an empty array, gives the remove label.
        /// </summary>
        public static string GetAddToHiddenChangesMenuItemText(string[] paths)
        {
            HiddenChangesFilesFilter filterHiddenChanges = FilterManager.Get().GetHiddenChangesFilter();

            foreach (string path in paths)
            {
                if (!filterHiddenChanges.IsHiddenChanged(path))
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MenuAddToHiddenChangesList);
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.MenuRemoveFromHiddenChangesList);
        }

        public static string GetAddToFilterByNameText(string[] paths)
        {
            if (paths.Length == 0)
                return string.Empty;

            if (paths.Length == 1)
            {
                string fileName = paths[0];
                // LastIndexOf returns -1 when no separator is found, so the +1 makes the start
                // index 0 and the whole string is returned. With '\\' as the separator,
                // "C:\\wk\\src\\a.txt" gives "a.txt".
                int lastIndexOfSlash = fileName.LastIndexOf(PathHelper.GetDirectorySeparatorChar(fileName)) + 1;
                return fileName.Substring(lastIndexOfSlash);
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.UsingItemName);
        }

        /// <summary>
        /// With several paths, those without an extension are skipped. A second distinct extension
        /// returns the generic label at once. Otherwise the single shared extension is used, for
        /// example ["a.cs", "b", "c.cs"] gives "*.cs". The set uses the default string comparer, so
        /// ".CS" and ".cs" count as different.
        /// </summary>
        public static string GetAddToFilterByExtensionText(string[] paths)
        {
            if (paths.Length == 0)
                return string.Empty;

            if (paths.Length == 1)
            {
                if (Path.HasExtension(paths[0]))
                    return String.Concat("*", Path.GetExtension(paths[0]));

                return string.Empty;
            }

            string extension = string.Empty;
            HashSet<string> allExtensions = new HashSet<string>();
            foreach (string path in paths)
            {
                if (!Path.HasExtension(path))
                    continue;

                extension = Path.GetExtension(path);
                allExtensions.Add(extension);

                if (allExtensions.Count > 1)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.UsingItemExtension);
            }

            // Reached when no path had an extension, so extension was never assigned.
            if (string.IsNullOrEmpty(extension))
                return string.Empty;

            return String.Concat("*", extension);
        }

        public static string GetAddToFilterByPathText(string[] paths, WorkspaceInfo wkInfo)
        {
            if (paths.Length == 0)
                return string.Empty;

            if (paths.Length == 1)
            {
                string relPath = WorkspacePath.GetWorkspaceRelativePath(wkInfo.ClientPath, paths[0]);
                // The relative path gets a leading "/" and forward slashes, so "src\\a.txt"
                // becomes "/src/a.txt".
                return string.Format("{0}{1}", "/", relPath.Replace("\\", "/"));
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.UsingItemFullPath);
        }

        /// <summary>
        /// Run calls Confirm with the generated rules first and calls GetRules only after Confirm
        /// has returned true.
        /// </summary>
        public interface IConfirmFilterDialog
        {
            bool Confirm(string[] rules);
            string[] GetRules();
        }
    }
}
