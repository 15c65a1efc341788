/*
 * Orders configuration tree nodes for a view sorted by column. The comparer is built with a column
 * key. On each comparison it matches that key against the localized column titles and hands the
 * pair to the comparer for that column. The last-edited-by column is compared here by owner name.
 * A key that matches no title makes every pair compare equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public class ConfigurationTreeComparer : IComparer<ConfigurationTreeNode>
    {
        public ConfigurationTreeComparer(string key)
        {
            mKey = key;
        }

        public int Compare(ConfigurationTreeNode xNode, ConfigurationTreeNode yNode)
        {
            // Two nulls are equal. When exactly one side is null the result is 1, whichever side
            // it is.
            if (xNode == null && yNode == null)
                return 0;

            if (xNode == null || yNode == null)
            {
                return 1;
            }

            // Each check reads the localized title again, so the key must be the column text in
            // the current language, not an internal identifier.
            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.ItemColumn))
                return mItemComparer.Compare(xNode, yNode);

            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.StatusColumn))
                return mStatusComparer.Compare(xNode, yNode);

            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.SizeColumn))
                return mSizeComparer.Compare(xNode, yNode);

            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.DateModifiedColumn))
                return mDateComparer.Compare(xNode, yNode);

            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.ChangesetColumn))
                return mChangesetComparer.Compare(xNode, yNode);

            if (mKey == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.LastEditedByColumn))
                return CompareOwner(xNode, yNode);

            return 0;
        }

        /// <summary>
        /// Owner names come from ConfigurationTreeInfoView.GetNodeOwner, so private nodes and nodes
        /// without revision info compare as empty strings.
        /// </summary>
        int CompareOwner(ConfigurationTreeNode x, ConfigurationTreeNode y)
        {
            return mTextComparer.Compare(
                ConfigurationTreeInfoView.GetNodeOwner(x),
                ConfigurationTreeInfoView.GetNodeOwner(y));
        }

        string mKey;
        /// <summary>
        /// Case-insensitive under the invariant culture, so "abc" and "ABC" tie, and the order does
        /// not change with the user's locale.
        /// </summary>
        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);

        IComparer mItemComparer = new PlasticGui.ConfigurationTreeNodeItemComparer();
        IComparer mStatusComparer = new PlasticGui.ConfigurationTreeNodeStatusComparer();
        IComparer mSizeComparer = new ConfigurationTreeNodeSizeComparer();
        IComparer mDateComparer = new ConfigurationTreeNodeDateComparer();
        IComparer mChangesetComparer = new ConfigurationTreeNodeChangesetComparer();
    }
}
