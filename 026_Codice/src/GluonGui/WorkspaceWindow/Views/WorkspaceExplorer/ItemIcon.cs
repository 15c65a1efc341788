/*
 * Computes the icon flags for a workspace tree node in two ways: by querying the client API and
 * file system for a path, or by reading a precomputed status from a status loader. Both start from
 * Private and return that alone for an unloaded node. Both add XLink or UnresolvedXLink when the
 * node carries an xlink. They then walk a priority chain in which the first matching state adds
 * its flag and returns. The small private helpers are shared by both methods.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using Codice.ThemeImages;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class ItemIcon
    {
        /// <summary>
        /// Checks in priority order: not on disk, locally copied or copied to be merged, checked
        /// out per revision info, changed, controlled, ignored. For example, a file that is both
        /// copied and changed gets Private|CheckedOut only, because the copy check returns before
        /// the change check.
        /// </summary>
        public static ItemIconImageType GetFlagsFromPath(ConfigurationTreeNode node, string path)
        {
            var flags = ItemIconImageType.Private;

            if (!node.IsLoaded)
                return flags;

            if (IsXLink(node))
            {
                flags |= IsUnresolvedXlink(node) ?
                    ItemIconImageType.UnresolvedXLink : ItemIconImageType.XLink;
            }

            bool bIsLocallyCopied, bIsCopiedToBeMerged;
            // The copy status is fetched before the on-disk test, but it is only acted on once the
            // path is known to exist on disk.
            bIsLocallyCopied = PlasticGui.Plastic.API.IsCopied(path, out bIsCopiedToBeMerged);

            if (!IsOnDisk(path))
            {
                flags |= ItemIconImageType.NotOnDisk;
                return flags;
            }

            if (bIsLocallyCopied || bIsCopiedToBeMerged)
            {
                flags |= ItemIconImageType.CheckedOut;
                return flags;
            }

            if (node.RevInfo != null && node.RevInfo.CheckedOut)
            {
                flags |= ItemIconImageType.CheckedOut;
                return flags;
            }

            if (Codice.Client.GameUI.Trees.ConfigurationTreeNodeChangedStatus.IsChanged(
                    node, path))
            {
                flags |= ItemIconImageType.Changed;
                return flags;
            }

            if (IsControlled(node))
            {
                flags |= ItemIconImageType.Controlled;
                return flags;
            }

            // A loaded node that is not a PrivateConfigurationTreeNode has already returned as
            // Controlled, so only private nodes reach the ignored-filter check.
            if (PlasticGui.WorkspaceWindow.FilterManager.Get().GetIgnoredFilter().IsIgnored(path))
            {
                flags |= ItemIconImageType.Ignored;
                return flags;
            }

            return flags;
        }

        /// <summary>
        /// A null status loader is treated the same as a node with no status entry.
        /// </summary>
        public static ItemIconImageType GetFlagsFromStatus(
            ConfigurationTreeNode node, Explorer.StatusLoader statusLoader)
        {
            var flags = ItemIconImageType.Private;

            if (!node.IsLoaded)
                return flags;

            if (IsXLink(node))
            {
                flags |= IsUnresolvedXlink(node) ?
                    ItemIconImageType.UnresolvedXLink : ItemIconImageType.XLink;
            }

            LocalConfigurationNodeStatus ocNodeStatus =
                statusLoader == null ? null : statusLoader.GetStatus(node);

            if (ocNodeStatus == null)
            {
                // If a node is alone, typically the parent is not being loaded and the child
                //   is just recently added, so just paint it as checkedout, and move on
                if (node.IsAdded)
                {
                    return flags | ItemIconImageType.CheckedOut;
                }

                // With no status entry, a loaded node that is not private still shows as
                // Controlled.
                if (IsControlled(node))
                    flags |= ItemIconImageType.Controlled;

                return flags;
            }

            if (ocNodeStatus.IsIgnored)
            {
                // Returns the bare Ignored flag, dropping Private and any xlink flag set above.
                return ItemIconImageType.Ignored;
            }

            // Locked and Retained accumulate without ending the chain, so a locked, checked-out
            // item gets Private|Locked|CheckedOut.
            if (ocNodeStatus.IsLocked)
                flags |= ItemIconImageType.Locked;

            if (ocNodeStatus.IsRetained)
                flags |= ItemIconImageType.Retained;

            if (ocNodeStatus.IsNotOnDisk)
            {
                flags |= ItemIconImageType.NotOnDisk;
                return flags;
            }

            if (ocNodeStatus.IsCheckedOut || ocNodeStatus.IsCopied ||
                ocNodeStatus.IsReplaced || ocNodeStatus.IsAdded)
            {
                flags |= ItemIconImageType.CheckedOut;
                return flags;
            }

            if (ocNodeStatus.IsOutOfDate)
            {
                flags |= ItemIconImageType.OutOfDate;
                return flags;
            }

            if (ocNodeStatus.IsChanged)
            {
                flags |= ItemIconImageType.Changed;
                return flags;
            }

            if (IsControlled(node))
            {
                flags |= ItemIconImageType.Controlled;
                return flags;
            }

            return flags;
        }

        static bool IsXLink(ConfigurationTreeNode node)
        {
            return node.Xlink != null;
        }

        static bool IsUnresolvedXlink(ConfigurationTreeNode node)
        {
            return ClientXlink.IsUnresolvedClientXlink(node.Xlink);
        }

        static bool IsOnDisk(string path)
        {
            return BaseServices.IsOnDisk(path);
        }

        /// <summary>
        /// Private nodes never count as controlled; any other node counts as controlled exactly
        /// when it is loaded.
        /// </summary>
        static bool IsControlled(ConfigurationTreeNode node)
        {
            if (node as PrivateConfigurationTreeNode != null)
                return false;

            return node.IsLoaded;
        }
    }
}
