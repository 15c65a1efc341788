/*
 * Three non-generic comparers sort ConfigurationTreeNode objects in ascending order by size, by
 * date or by changeset number, for use where an IComparer is required. Each one puts null before
 * any node and casts its arguments, so arguments of other types throw InvalidCastException. The
 * size and changeset comparisons go through LongComparer.
 */
using System.Collections;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views
{
    public class ConfigurationTreeNodeSizeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            ConfigurationTreeNode xConfigurationTreeNode = (ConfigurationTreeNode)x;
            ConfigurationTreeNode yConfigurationTreeNode = (ConfigurationTreeNode)y;

            return LongComparer.Compare(
                xConfigurationTreeNode.GetSize(),
                yConfigurationTreeNode.GetSize());
        }
    }

    public class ConfigurationTreeNodeDateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            ConfigurationTreeNode xConfigurationTreeNode = (ConfigurationTreeNode)x;
            ConfigurationTreeNode yConfigurationTreeNode = (ConfigurationTreeNode)y;

            // A node with RevInfo is dated by its revision's UtcTimeStamp; a node without one
            // falls back to its own Timestamp.
            System.DateTime xDate = xConfigurationTreeNode.RevInfo != null ?
                xConfigurationTreeNode.RevInfo.UtcTimeStamp : xConfigurationTreeNode.Timestamp;
            System.DateTime yDate = yConfigurationTreeNode.RevInfo != null ?
                yConfigurationTreeNode.RevInfo.UtcTimeStamp : yConfigurationTreeNode.Timestamp;
            return xDate.CompareTo(yDate);
        }
    }

    public class ConfigurationTreeNodeChangesetComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            ConfigurationTreeNode xConfigurationTreeNode = (ConfigurationTreeNode)x;
            ConfigurationTreeNode yConfigurationTreeNode = (ConfigurationTreeNode)y;

            // Nodes without RevInfo have no changeset, so they sort before nodes that have one,
            // the same way nulls do above.
            if (xConfigurationTreeNode.RevInfo == null && yConfigurationTreeNode.RevInfo == null)
                return 0;
            if (xConfigurationTreeNode.RevInfo == null)
                return -1;
            if (yConfigurationTreeNode.RevInfo == null)
                return 1;
            return LongComparer.Compare(
                xConfigurationTreeNode.RevInfo.Changeset,
                yConfigurationTreeNode.RevInfo.Changeset);
        }
    }

    public class LongComparer
    {
        /// <summary>
        /// Returns only -1, 0 or 1, because the difference of two longs may not fit in an int. For
        /// example, 5000000000 minus 0 exceeds int.MaxValue.
        /// </summary>
        public static int Compare(long x, long y)
        {
            if (x == y)
                return 0;
            if (x < y)
                return -1;
            return 1;
        }
    }
}
