/*
 * Holds the latest calculated workspace status and turns it into per-node status values and
 * display strings for the explorer. A calculator thread publishes results through
 * SetCalculatedStatus, while the view reads them through GetStatus and GetStatusStr. All access to
 * the shared reference goes through one lock. A null status means the calculation has not
 * finished, and a non-empty error message suppresses every per-node status.
 */
using System.Text;

using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class StatusLoader
    {
        /// <summary>
        /// Source of per-node status; GetErrorMessage non-empty means GetStatus must not be relied
        /// on.
        /// </summary>
        public interface ICalculatedStatus
        {
            LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node);

            string GetErrorMessage();
        }

        /// <summary>
        /// Replaces the published result atomically; readers see either the old or the new status,
        /// never a mix.
        /// </summary>
        public void SetCalculatedStatus(ICalculatedStatus status)
        {
            lock (mSyncLock)
            {
                mStatus = status;
            }
        }

        /// <summary>
        /// Returns null both while calculating and when the calculation failed, so callers cannot
        /// tell those apart here; GetStatusStr does distinguish them.
        /// </summary>
        public LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node)
        {
            // The reference is read once so both checks and the lookup use the same result even if
            // another thread publishes a new one.
            ICalculatedStatus status = GetCalculatedStatus();
            if (status == null)
                return null;

            if (!string.IsNullOrEmpty(status.GetErrorMessage()))
                return null;

            return status.GetStatus(node);
        }

        public string GetStatusStr(ConfigurationTreeNode node)
        {
            ICalculatedStatus status = GetCalculatedStatus();
            if (status == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.Calculating);

            if (!string.IsNullOrEmpty(status.GetErrorMessage()))
                return status.GetErrorMessage();

            LocalConfigurationNodeStatus nodeStatus = status.GetStatus(node);

            // No status entry means nothing notable happened to the node, so it is labeled by
            // kind: private, added, or plainly controlled.
            if (nodeStatus == null)
            {
                if (node is PrivateConfigurationTreeNode)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Private);

                if (node.IsAdded)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusAdded);

                return PlasticLocalization.GetString(PlasticLocalization.Name.Controlled);
            }

            return GetStatusStr(nodeStatus);
        }

        ICalculatedStatus GetCalculatedStatus()
        {
            lock (mSyncLock)
            {
                return mStatus;
            }
        }

        /// <summary>
        /// Builds a combined label by appending each applicable flag's text followed by " | " in a
        /// fixed order, then cutting the trailing separator. For example, "A" and "B" give "A | B |
        /// " (8 chars), trimmed to its first 5, "A | B". Ignored nodes short-circuit to a single
        /// label.
        /// </summary>
        static string GetStatusStr(LocalConfigurationNodeStatus nodeStatus)
        {
            if (nodeStatus.IsIgnored)
                return PlasticLocalization.GetString(PlasticLocalization.Name.StatusIgnored);

            StringBuilder str = new StringBuilder();

            if (nodeStatus.IsUnderUnresolvedXlink)
            {
                str.Append(PlasticLocalization.GetString(
                    PlasticLocalization.Name.StatusCannotResolveXlink, nodeStatus.UnresolvedXlink.ChangesetGuid, nodeStatus.UnresolvedXlink.RepSpec));

                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsCannotMerge)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusCannotMerge));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsOutOfDate)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusOutOfDate));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsDeletedOnServer)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusDeletedOnServer));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsLocked)
            {
                str.Append(PlasticLocalization.GetString(
                        PlasticLocalization.Name.StatusLocked, nodeStatus.LockOwnerName));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsRetained)
            {
                str.Append(PlasticLocalization.GetString(
                        PlasticLocalization.Name.StatusRetained, nodeStatus.LockOwnerName));
                str.Append(STATUS_SEPARATOR);
            }

            // Checked-out-and-changed gets one combined label, so the separate CheckedOut and
            // Changed labels below never both appear.
            if (nodeStatus.IsCheckedOut && nodeStatus.IsChanged)
            {
                str.Append(PlasticLocalization.GetString(
                    PlasticLocalization.Name.StatusCheckedOutAndChanged));

                str.Append(STATUS_SEPARATOR);
            }
            else
            {
                if (nodeStatus.IsCheckedOut)
                {
                    str.Append(PlasticLocalization.GetString(
                        PlasticLocalization.Name.StatusCheckedOut));

                    str.Append(STATUS_SEPARATOR);
                }
            }

            if (nodeStatus.IsChanged && !nodeStatus.IsCheckedOut)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusChanged));
                str.Append(STATUS_SEPARATOR);
            }

            // Copied and replaced nodes share the same Replaced label.
            if (nodeStatus.IsCopied || nodeStatus.IsReplaced)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusReplaced));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsNotOnDisk)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusNotOnDisk));
                str.Append(STATUS_SEPARATOR);
            }

            if (nodeStatus.IsAdded)
            {
                str.Append(PlasticLocalization.GetString(PlasticLocalization.Name.StatusAdded));
                str.Append(STATUS_SEPARATOR);
            }

            // No flag matched, so the builder is empty and there is no separator to trim.
            if (str.Length < STATUS_SEPARATOR.Length)
                return string.Empty;

            return str.ToString(0, str.Length - STATUS_SEPARATOR.Length);
        }

        readonly object mSyncLock = new object();

        const string STATUS_SEPARATOR = " | ";

        ICalculatedStatus mStatus;
    }
}
