/*
 * Holds a custom Branch Explorer filter: the selected branch GUIDs, the filter type and a quoted
 * list of branch names for display. The public constructor builds one from the selected BranchInfo
 * objects. LoadFromConfig and StoreToConfig move it to and from the workspace's section of the GUI
 * config through BranchExplorerSettings. In the config, the GUIDs are stored as one
 * comma-separated string and the type as its enum name. Loading returns null whenever the names,
 * the type or the GUID list is empty or cannot be parsed, so callers can treat null as "no custom
 * filter".
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class CustomFilterData
    {
        public List<Guid> Branches = null;
        public CustomFilterType CustomFilterType;
        public string BranchNamesText = null;

        /// <summary>
        /// Steps run in order and stop at the first missing piece: names text, then type, then
        /// GUIDs. A partly stored filter therefore loads as null rather than half-filled.
        /// </summary>
        public static CustomFilterData LoadFromConfig(WorkspaceInfo wkInfo)
        {
            CustomFilterData result = new CustomFilterData();

            BranchExplorerSettings.Data configData = BranchExplorerSettings
                .GetBranchExplorerSettings(PlasticGuiConfig.GetConfigFile(), wkInfo.Id);

            result.BranchNamesText = configData.BrExFilterBranchName.Trim();

            if (String.IsNullOrEmpty(result.BranchNamesText))
                return null;

            string customFilterType = configData.BrExFilterType.Trim();

            if (String.IsNullOrEmpty(customFilterType))
                return null;

            // Enum.Parse here is case-sensitive. Text that does not name a member falls back to
            // Selected instead of rejecting the whole filter.
            try
            {
                result.CustomFilterType =
                    (CustomFilterType)Enum.Parse(
                        typeof(CustomFilterType), customFilterType);
            }
            catch
            {
                result.CustomFilterType = CustomFilterType.Selected;
            }

            // A null result from ParseGuidList means the list was empty or held a malformed GUID.
            // In either case the stored filter is discarded.
            result.Branches = ParseGuidList(
                configData.BrExFilterSelectedBranches);

            if (result.Branches == null)
                return null;

            return result;
        }

        /// <summary>
        /// A null filter is stored as three empty strings (see GetConfigData). LoadFromConfig later
        /// reads those back as null, which clears the saved filter.
        /// </summary>
        public static void StoreToConfig(
            CustomFilterData customFilterData,
            WorkspaceInfo wkInfo)
        {
            BranchExplorerSettings.SaveBranchExplorerSettings(
                PlasticGuiConfig.GetConfigFile(),
                wkInfo.Id,
                GetConfigData(customFilterData));
        }

        /// <summary>
        /// Branches and their names are added in the same loop, so GUIDs and names keep the same
        /// order as the input list.
        /// </summary>
        public CustomFilterData(IList<BranchInfo> branches, CustomFilterType type)
        {
            Branches = new List<Guid>();
            CustomFilterType = type;

            List<string> branchNames = new List<string>();

            foreach (BranchInfo branch in branches)
            {
                Branches.Add(branch.GUID);
                branchNames.Add(branch.BranchName);
            }

            BranchNamesText = GetSelectedBranchNamesText(branchNames);
        }

        /// <summary>
        /// Used only by LoadFromConfig, which fills the fields one at a time as each config value
        /// is validated.
        /// </summary>
        private CustomFilterData()
        {
        }

        /// <summary>
        /// The two special filter types wrap the names in a localized sentence. Any other type
        /// shows the quoted names alone.
        /// </summary>
        public string GetDisplayText()
        {
            if (CustomFilterType == CustomFilterType.SelectedAndRelated)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerIncomingSelectedAndRelated,
                    BranchNamesText);

            if (CustomFilterType == CustomFilterType.PendingMergesSelected)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerCustomFilterPendingMergesOn,
                    BranchNamesText);

            return BranchNamesText;
        }

        /// <summary>
        /// Puts each name in double quotes and separates them with ", ". For example, /main and
        /// /main/task give "/main", "/main/task". An empty list gives just two quote characters.
        /// </summary>
        string GetSelectedBranchNamesText(List<string> branchNames)
        {
            return string.Format("\"{0}\"",
                string.Join("\", \"", branchNames.ToArray()));
        }

        /// <summary>
        /// Appends a comma only between entries, never after the last one. Two GUIDs give "g1,g2",
        /// one gives "g1" and none gives an empty string.
        /// </summary>
        string GetGuidList()
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < Branches.Count; i++)
            {
                result.Append(Branches[i]);

                if (i < Branches.Count - 1)
                    result.Append(',');
            }

            return result.ToString();
        }

        static BranchExplorerSettings.Data GetConfigData(
            CustomFilterData customFilterData)
        {
            if (customFilterData == null)
                return new BranchExplorerSettings.Data(string.Empty, string.Empty, string.Empty);

            return new BranchExplorerSettings.Data(
                customFilterData.BranchNamesText,
                customFilterData.GetGuidList(),
                customFilterData.CustomFilterType.ToString());
        }

        /// <summary>
        /// Splits the whole string on commas and parses each part as a GUID. Any part that fails to
        /// parse makes the whole result null. For example, "g1," yields an empty second part, which
        /// throws and returns null.
        /// </summary>
        static List<Guid> ParseGuidList(string guidList)
        {
            if (string.IsNullOrEmpty(guidList))
                return null;

            List<Guid> result = new List<Guid>();
            string[] guidListParts = guidList.Trim().Split(',');

            try
            {
                foreach (string guid in guidListParts)
                    result.Add(new Guid(guid));
            }
            catch
            {
                return null;
            }

            return result;
        }
    }
}
