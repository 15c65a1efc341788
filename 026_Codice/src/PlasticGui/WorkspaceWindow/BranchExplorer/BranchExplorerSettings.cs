/*
 * Reads and writes a workspace's custom Branch Explorer filter as three strings in a configuration
 * file. The strings are the branch names text, the selected branch list and the filter type. Each
 * workspace has its own section, named after the workspace id's string form.
 * GetBranchExplorerSettings copies the section's values into an immutable Data holder.
 * SaveBranchExplorerSettings sets the same three keys from a Data and then saves the file.
 */
using System;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class BranchExplorerSettings
    {
        public static Data GetBranchExplorerSettings(string configFile, Guid wkId)
        {
            // The section name is the workspace GUID as a string, so two workspaces sharing one
            // config file keep separate filters.
            ConfigurationSection section = ConfigurationManager.GetSection(
                configFile, wkId.ToString());

            return new Data(
                section.GetString(BrExFilterBranchNamesSetting),
                section.GetString(BrExFilterSelectedBranchesSetting),
                section.GetString(BrExFilterTypeSetting)
                );
        }

        public static void SaveBranchExplorerSettings(
            string configFile,
            Guid wkId,
            Data data)
        {
            ConfigurationManager.SetEntry(configFile, wkId.ToString(),
                BrExFilterBranchNamesSetting, data.BrExFilterBranchName);

            ConfigurationManager.SetEntry(configFile, wkId.ToString(),
                BrExFilterSelectedBranchesSetting,
                data.BrExFilterSelectedBranches);

            ConfigurationManager.SetEntry(configFile, wkId.ToString(),
                BrExFilterTypeSetting, data.BrExFilterType);

            // Save runs only after all three entries are set, so the file is written once with the
            // whole filter.
            ConfigurationManager.Save(configFile);
        }

        /// <summary>
        /// An immutable snapshot of the three stored strings, used for both loading and saving.
        /// </summary>
        public class Data
        {
            public Data(
                string brExFilterBranchName,
                string brExFilterSelectedBranches,
                string brExFilterType)
            {
                BrExFilterBranchName = brExFilterBranchName;
                BrExFilterSelectedBranches = brExFilterSelectedBranches;
                BrExFilterType = brExFilterType;
            }

            public readonly string BrExFilterBranchName;
            public readonly string BrExFilterSelectedBranches;
            public readonly string BrExFilterType;
        }

        /// <summary>
        /// These keys are used for both reading and writing, so renaming one would leave values
        /// that were already saved unreadable.
        /// </summary>
        const string BrExFilterBranchNamesSetting = "branchexplorer.customfilterbranchnames";
        const string BrExFilterSelectedBranchesSetting = "branchexplorer.customfilterselectedbranches";
        const string BrExFilterTypeSetting = "branchexplorer.customfiltertype";
    }
}
