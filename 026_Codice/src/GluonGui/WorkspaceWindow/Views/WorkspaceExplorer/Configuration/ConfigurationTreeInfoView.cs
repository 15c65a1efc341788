/*
 * Turns configuration tree nodes into the text of each column and into their checkbox state.
 * GetColumnText picks a getter by comparing the requested column with the localized titles. Status
 * and size come from calculated fields that may not be ready yet. Owner, changeset and date come
 * from the node's revision info. The tree's comparer reuses GetNodeOwner, so sorting and display
 * agree on owner text.
 */
using System;

using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class ConfigurationTreeInfoView
    {
        public static string GetColumnText(
            ConfigurationTreeNode node,
            WkExplorerCalculatedFields calculatedFields,
            string columnIdentifier)
        {
            // Matched against localized column titles, so callers pass the displayed header text;
            // an identifier that matches none yields an empty cell.
            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn))
            {
                return GetNodeText(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
            {
                return GetNodeStatus(node, calculatedFields);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
            {
                return GetNodeSize(node, calculatedFields);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
            {
                return GetNodeChangeset(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.LastEditedByColumn))
            {
                return GetNodeOwner(node);
            }

            if (columnIdentifier == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
            {
                return GetNodeDate(node);
            }

            return string.Empty;
        }

        /// <summary>
        /// The box is checked when the node is loaded or marked to load; only a node that is
        /// neither shows unchecked.
        /// </summary>
        public static bool GetNodeChecked(ConfigurationTreeNode configurationTreeNode)
        {
            if (!configurationTreeNode.IsLoaded && !configurationTreeNode.IsChecked)
                return false;

            return true;
        }

        public static string GetNodeText(ConfigurationTreeNode node)
        {
            string text = node.Name;

            if (node.IsUnresolvedXlink)
            {
                text = string.Format("{0} ({1})", text,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ConfigurationUnresolvedXlink,
                        node.Xlink.ChangesetGuid, node.Xlink.RepSpec));
            }

            // Equal load and check states mean no pending change, so no suffix is added. A loaded
            // but unchecked node named Assets shows "Assets (unload)", and an unloaded but checked
            // one shows "Assets (load)". The suffix goes after any unresolved-xlink note.
            if (node.IsLoaded == node.IsChecked)
                return text;

            if (node.IsLoaded && !node.IsChecked)
            {
                return string.Format("{0} ({1})", text, "unload");
            }

            if (!node.IsLoaded && node.IsChecked)
            {
                return string.Format("{0} ({1})", text, "load");
            }

            return text;
        }

        public static string GetNodeStatus(
            ConfigurationTreeNode node,
            WkExplorerCalculatedFields calculatedFields)
        {
            // In configuration mode the status column stays blank; otherwise it is blank until a
            // status loader exists.
            if (calculatedFields.GetConfigurationMode() == ConfigurationMode.Configuration)
                return string.Empty;

            StatusLoader statusLoader = calculatedFields.GetStatusLoader();
            if (statusLoader == null)
                return string.Empty;

            return statusLoader.GetStatusStr(node);
        }

        public static string GetNodeSize(
            ConfigurationTreeNode node,
            WkExplorerCalculatedFields calculatedFields)
        {
            CalculatedSizes sizeCalculator = calculatedFields.GetCalculatedSizes();
            // With no size calculator yet, the localized "calculating" text is shown instead of a
            // size.
            if (sizeCalculator == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.Calculating);

            return sizeCalculator.GetSizeStr(node);
        }

        public static string GetNodeOwner(ConfigurationTreeNode node)
        {
            // Private nodes and nodes without revision info have no owner. Other nodes resolve the
            // owner's user name through the API against the node's own server.
            if (node is PrivateConfigurationTreeNode)
                return string.Empty;

            if (node.RevInfo == null)
                return string.Empty;

            return PlasticGui.Plastic.API.GetUserName(
                node.RepSpec.Server, node.RevInfo.Owner);
        }

        public static string GetNodeChangeset(ConfigurationTreeNode node)
        {
            if (node is PrivateConfigurationTreeNode)
                return string.Empty;

            if (node.RevInfo == null)
                return string.Empty;

            // A changeset of -1 is shown as an empty cell.
            if (node.RevInfo.Changeset == -1)
                return string.Empty;

            return node.RevInfo.Changeset.ToString();
        }

        public static string GetNodeDate(ConfigurationTreeNode node)
        {
            // Without revision info, the node's own timestamp is taken as UTC and converted to
            // local time. Both branches format the date with the current culture.
            if (node.RevInfo == null)
            {
                DateTime utcTimestamp = node.Timestamp;
                return utcTimestamp.ToLocalTime().ToString();
            }

            // Revision info whose local timestamp equals DateTime.MinValue counts as added and
            // gets an empty date.
            if (!IsAdded(node))
                return node.RevInfo.LocalTimeStamp.ToString();

            return string.Empty;
        }

        static bool IsAdded(ConfigurationTreeNode node)
        {
            return node.RevInfo.LocalTimeStamp == DateTime.MinValue;
        }
    }
}
