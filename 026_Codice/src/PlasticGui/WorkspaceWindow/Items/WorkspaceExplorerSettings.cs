/*
 * Stores per-workspace explorer state in a configuration file, using the workspace GUID as the
 * section name. Expanded, selected and recent paths are saved as one string joined with ";" and
 * read back as lists through ConvertSetting. The two scroll offsets are stored as doubles and read
 * as 0 when unset. Every save method writes its value and then calls ConfigurationManager.Save on
 * the file, so each change is persisted on its own.
 */
using System;
using System.Collections.Generic;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class WorkspaceExplorerSettings
    {
        public static List<string> GetExpandedPaths(string configFile, Guid wkId)
        {
            // Every getter and setter uses the same wkId.ToString() key, so reads and writes meet
            // in one section.
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            return ConvertSetting.ToList(
                section.GetString(ExpandedPathsSetting),
                PATH_SEPARATOR);
        }

        public static List<string> GetSelectedPaths(string configFile, Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            return ConvertSetting.ToList(
                section.GetString(SelectedPathsSetting),
                PATH_SEPARATOR);
        }

        /// <summary>
        /// Recent items use the same joined format as the other path lists.
        /// </summary>
        public static List<string> GetRecentItems(string configFile, Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            return ConvertSetting.ToList(
                section.GetString(RecentItemsSetting),
                PATH_SEPARATOR);
        }

        /// <summary>
        /// Returns the first stored selected path, or null when none is stored.
        /// </summary>
        public static string GetSingleSelectedPath(string configFile, Guid wkId)
        {
            List<string> selectedPaths = GetSelectedPaths(configFile, wkId);

            if (selectedPaths == null || selectedPaths.Count == 0)
                return null;

            return selectedPaths[0];
        }

        public static double GetScrollXPosition(string configFile, Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            // The float default 0.0f widens to the double 0 when no value is stored.
            return section.GetDouble(ScrollXPositionSetting, 0.0f);
        }

        public static double GetScrollYPosition(string configFile, Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            return section.GetDouble(ScrollYPositionSetting, 0.0f);
        }

        public static void SaveExpandedPaths(
            string configFile, Guid wkId,
            List<string> expandedPaths)
        {
            // The list setters go through SetEntry with the file and section name, while the
            // scroll setters below set the value on the section object itself.
            ConfigurationManager.SetEntry(
                configFile,
                wkId.ToString(),
                ExpandedPathsSetting,
                ConvertSetting.ToString(expandedPaths, PATH_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        public static void SaveSelectedPaths(
            string configFile, Guid wkId,
            List<string> selectedPaths)
        {
            ConfigurationManager.SetEntry(
                configFile,
                wkId.ToString(),
                SelectedPathsSetting,
                ConvertSetting.ToString(selectedPaths, PATH_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        public static void SaveRecentItems(
            string configFile, Guid wkId,
            List<string> recentItems)
        {
            ConfigurationManager.SetEntry(
                configFile,
                wkId.ToString(),
                RecentItemsSetting,
                ConvertSetting.ToString(recentItems, PATH_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        public static void SaveScrollXPosition(
            string configFile, Guid wkId,
            double scrollXPosition)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            section.SetDouble(ScrollXPositionSetting, scrollXPosition);

            ConfigurationManager.Save(configFile);
        }

        /// <summary>
        /// The argument is written under the Y-position key, then the file is saved.
        /// </summary>
        public static void SaveScrollYPosition(
            string configFile, Guid wkId,
            double scrollXPosition)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            section.SetDouble(ScrollYPositionSetting, scrollXPosition);

            ConfigurationManager.Save(configFile);
        }

        /// <summary>
        /// One separator is shared by the save and read paths, so lists round-trip through the same
        /// format.
        /// </summary>
        const string PATH_SEPARATOR = ";";
        const string ExpandedPathsSetting = "workspaceexplorer.expandedpaths";
        const string SelectedPathsSetting = "workspaceexplorer.selectedpaths";
        const string RecentItemsSetting = "workspaceexplorer.recentitems";
        const string ScrollXPositionSetting = "workspaceexplorer.scrollxposition";
        const string ScrollYPositionSetting = "workspaceexplorer.scrollyposition";
    }
}
