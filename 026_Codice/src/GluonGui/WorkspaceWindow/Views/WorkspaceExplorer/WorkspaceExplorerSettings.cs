/*
 * Reads and writes the workspace explorer's saved view state for each workspace: expanded and
 * selected paths, scroll offsets and two options for private items. Every value lives in a section
 * of the given config file named after the workspace GUID, so several workspaces can share one
 * file without clashing. Getters fall back to defaults when a value is absent, and each save
 * writes the file at once.
 */
using System.Collections.Generic;

using Codice.Utils;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class WorkspaceExplorerSettings
    {
        public static List<string> GetExpandedPaths(string configFile, System.Guid wkId)
        {
            // The section name is the GUID's default string form, so one workspace always maps to
            // the same section. Path lists are stored as a single string joined with
            // PATH_SEPARATOR and turned back into a list on read.
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return ConvertSetting.ToList(
                section.GetString(ExpandedPathsSetting), PATH_SEPARATOR);
        }

        public static List<string> GetSelectedPaths(string configFile, System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return ConvertSetting.ToList(
                section.GetString(SelectedPathsSetting), PATH_SEPARATOR);
        }

        /// <summary>
        /// A scroll offset that was never saved reads as 0.
        /// </summary>
        public static double GetScrollXPosition(string configFile, System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return section.GetDouble(ScrollXPositionSetting, 0);
        }

        public static double GetScrollYPosition(string configFile, System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return section.GetDouble(ScrollYPositionSetting, 0);
        }

        /// <summary>
        /// Both flags read as false when never saved.
        /// </summary>
        public static bool GetArePrivateItemsHidden(string configFile, System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return section.GetBool(ArePrivateItemsHiddenSetting, false);
        }

        public static bool GetExcludePrivateItemsSize(string configFile, System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return section.GetBool(ExcludePrivateItemsSizeSetting, false);
        }

        /// <summary>
        /// Path lists are written through SetEntry, while the scalar settings are set on the
        /// section. Every save flushes the config file immediately, so saving several settings
        /// writes it several times.
        /// </summary>
        public static void SaveExpandedPaths(
            string configFile, System.Guid wkId, List<string> expandedPaths)
        {
            ConfigurationManager.SetEntry(configFile, wkId.ToString(),
                ExpandedPathsSetting, ConvertSetting.ToString(expandedPaths, PATH_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        public static void SaveSelectedPaths(
            string configFile, System.Guid wkId, List<string> selectedPaths)
        {
            ConfigurationManager.SetEntry(configFile, wkId.ToString(),
                SelectedPathsSetting, ConvertSetting.ToString(selectedPaths, PATH_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        public static void SaveScrollXPosition(
            string configFile, System.Guid wkId, double scrollXPosition)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            section.SetDouble(ScrollXPositionSetting, scrollXPosition);
            ConfigurationManager.Save(configFile);
        }

        public static void SaveScrollYPosition(
            string configFile, System.Guid wkId, double scrollYPosition)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            section.SetDouble(ScrollYPositionSetting, scrollYPosition);
            ConfigurationManager.Save(configFile);
        }

        public static void SaveArePrivateItemsHidden(
            string configFile, System.Guid wkId, bool arePrivateItemsHidden)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            section.SetBool(ArePrivateItemsHiddenSetting, arePrivateItemsHidden);
            ConfigurationManager.Save(configFile);
        }

        public static void SaveExcludePrivateItemsSize(
            string configFile, System.Guid wkId, bool excludePrivateItemsSize)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            section.SetBool(ExcludePrivateItemsSizeSetting, excludePrivateItemsSize);
            ConfigurationManager.Save(configFile);
        }

        /// <summary>
        /// Separator handed to ConvertSetting for path lists in both directions; reading and
        /// writing must use the same one.
        /// </summary>
        const string PATH_SEPARATOR = ";";

        /// <summary>
        /// Keys inside the workspace section. Renaming one leaves earlier saved values unread, so
        /// the getters return their defaults.
        /// </summary>
        const string ExpandedPathsSetting = "workspaceexplorer.expandedpaths";
        const string SelectedPathsSetting = "workspaceexplorer.selectedpaths";
        const string ScrollXPositionSetting = "workspaceexplorer.scrollxposition";
        const string ScrollYPositionSetting = "workspaceexplorer.scrollyposition";

        const string ArePrivateItemsHiddenSetting = "workspaceexplorer.areprivateitemshidden";
        const string ExcludePrivateItemsSizeSetting = "workspaceexplorer.excludeprivateitemssize";
    }
}
