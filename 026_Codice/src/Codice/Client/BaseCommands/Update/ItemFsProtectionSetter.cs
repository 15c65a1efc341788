/*
 * Applies the tree's filesystem protection value to an item on disk after an update. This happens
 * on non-Windows platforms only, when the tree value is positive and the item is missing or its
 * on-disk value differs. Whether the item must stay writable is forced by the caller or asked of
 * the update's read-only setter. Any failure is logged as a warning and swallowed, so the update
 * goes on.
 */
using Codice.Client.Common;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;
using Codice.Utils;

using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.Update
{
    internal static class ItemFsProtectionSetter
    {
        internal static void SetItemFSProtectionIfNeeded(
            UpdateNode node, UpdateCommonData updData, bool bForceKeepWritable)
        {
            if (!NeedSetItemFsProtection(node.TreeNode, node.FsNode))
                return;

            try
            {
                bool bKeepWritable = bForceKeepWritable ||
                    HasToKeepWritable(node, updData);

                BaseServices.SetItemFSProtection(node.Path, node.FsNode.IsDir,
                    node.TreeNode.ItemFSProtection, bKeepWritable);
            }
            catch
            {
                // nothing to do, but, log it
                mLog.WarnFormat("Error setting the fsprot to the item '{0}'", node.Path);
            }
        }

        static bool NeedSetItemFsProtection(TreeNode treeNode, FsNode fsNode)
        {
            if (PlatformIdentifier.IsWindows())
                return false;

            // A tree value of zero or less means there is no protection to apply.
            if (treeNode.ItemFSProtection <= 0)
                return false;

            // A missing item has no value on disk to compare against, so protection is always
            // applied.
            if (fsNode.IsMissing)
                return true;

            int fsnodeProtection = BaseServices.GetItemFSProtection(fsNode);

            return treeNode.ItemFSProtection != fsnodeProtection;
        }

        static bool HasToKeepWritable(UpdateNode node, UpdateCommonData updData)
        {
            return updData.ReadOnlySetter.KeepWritable(node.Path, node.WkNode.RevInfo);
        }

        static readonly ILog mLog = LogManager.GetLogger("Update");
    }
}
