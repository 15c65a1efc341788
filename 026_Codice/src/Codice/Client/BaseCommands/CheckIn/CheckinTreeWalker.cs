/*
 * Walks a check-in's changed-node tree to collect client paths, with or without status text, to
 * count descendant nodes, and to choose which file nodes need their content uploaded. The entry
 * points start at CheckinData.ChangedTree or a given root, and use the ICheckinChangedPathResolver
 * to turn each node into a client path. The private helpers recurse depth-first, handling a parent
 * before its children, and append to a list the caller owns. Upload selection also adds the size
 * of each chosen file to a ref total.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Tree;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.CheckIn
{
    public static class CheckinTreeWalker
    {
        /// <summary>
        /// Passes bOnlyFiles as false, so directories are listed as well as files, including the
        /// root node itself, in tree order.
        /// </summary>
        internal static List<string> GetPathsWithStatus(CheckinData ciData)
        {
            List<string> pathsWithStatus = new List<string>();

            FillPathsWithStatus(
                ciData.ChangedTree,
                ciData.ChangedPathResolver,
                false,
                pathsWithStatus);

            return pathsWithStatus;
        }

        /// <summary>
        /// Lists only non-link file nodes that carry ClientCheckinItemData, as bare paths without
        /// status, and returns the List&lt;string&gt; through the non-generic IList.
        /// </summary>
        internal static System.Collections.IList GetFilePaths(CheckinData ciData)
        {
            List<string> pathsWithStatus = new List<string>();

            FillPaths(
                ciData.ChangedTree,
                ciData.ChangedPathResolver,
                true,
                pathsWithStatus);

            return pathsWithStatus;
        }

        /// <summary>
        /// Counts descendants but not the node itself. A root with two children, one of which has
        /// three children, gives 2 + 3 = 5, and a null node or a leaf gives 0.
        /// </summary>
        internal static long GetAffectedItemsNumber(TreeChangedNode node)
        {
            long items = 0;

            if (node == null || !node.HasChildren)
                return items;

            items = node.ChildrenCount;

            foreach (TreeChangedNode child in node.Children)
            {
                items += GetAffectedItemsNumber(child);
            }

            return items;
        }

        /// <summary>
        /// totalSize starts at zero here and ends as the sum of Size over the returned nodes.
        /// </summary>
        internal static List<TreeChangedNode> GetCiItemsToUpload(
            TreeChangedNode changedTree,
            ICheckinChangedPathResolver chgPathResolver,
            out long totalSize)
        {
            List<TreeChangedNode> ciItems = new List<TreeChangedNode>();

            totalSize = 0;

            GetCiItems(
                changedTree,
                chgPathResolver,
                ciItems,
                ref totalSize);

            return ciItems;
        }

        static void FillPaths(
            TreeChangedNode node,
            ICheckinChangedPathResolver chgPathResolver,
            bool bOnlyFiles,
            List<string> result)
        {
            if (node == null)
                return;

            ClientCheckinItemData ciData = node.CheckinData as ClientCheckinItemData;

            // Nodes without ClientCheckinItemData are skipped, but their children are still
            // visited.
            if (ciData != null && !ciData.bLink && (!bOnlyFiles || ciData.bFile))
            {
                result.Add(chgPathResolver.GetClientPath(node));
            }

            if (!node.HasChildren)
                return;

            foreach (TreeChangedNode child in node.Children)
            {
                FillPaths(child, chgPathResolver, bOnlyFiles, result);
            }
        }

        public static void FillPathsWithStatus(
            TreeChangedNode node,
            ICheckinChangedPathResolver chgPathResolver,
            bool bOnlyFiles,
            List<string> result)
        {
            if (node == null)
                return;

            // With bOnlyFiles false every node is added; with true, only non-directory nodes are
            // added.
            if (!node.IsDirectory() || !bOnlyFiles)
                AddNodeToResult(node, chgPathResolver, result);

            if (!node.HasChildren)
                return;

            foreach (TreeChangedNode child in node.Children)
                FillPathsWithStatus(child, chgPathResolver, bOnlyFiles, result);
        }

        static void AddNodeToResult(
            TreeChangedNode node,
            ICheckinChangedPathResolver chgPathResolver,
            List<string> result)
        {
            string nodePath = chgPathResolver.GetClientPath(node);

            string status = NodeStatusMachineReadable.GetReadableStatus(node);

            // A moved node that is also checked out or replaced yields two entries for the same
            // path: a CH entry first, then one with its computed status.
            if (node.Moved && (node.CheckedOut || node.Replaced))
            {
                string pathWithStatusMoved =
                    PathWithStatusUtils.PathWithStatus(
                        "CH", nodePath, node.IsDirectory(),
                        node.Xlinked);

                result.Add(pathWithStatusMoved);
            }

            string pathWithStatus = PathWithStatusUtils.PathWithStatus(
                status, nodePath, node.IsDirectory(), node.Xlinked);
            result.Add(pathWithStatus);
        }

        static void GetCiItems(
            TreeChangedNode node,
            ICheckinChangedPathResolver chgPathResolver,
            List<TreeChangedNode> fileToUpload,
            ref long totalSize)
        {
            if (node == null)
                return;

            ClientCheckinItemData ciData = node.CheckinData as ClientCheckinItemData;

            // Only nodes whose item data marks a file are candidates, and everything else is only
            // descended into. The children of a file node are not visited.
            if (ciData == null || !ciData.bFile)
            {
                if (!node.HasChildren)
                    return;

                foreach (TreeChangedNode child in node.Children)
                    GetCiItems(
                        child,
                        chgPathResolver,
                        fileToUpload,
                        ref totalSize);

                return;
            }

            // Shelve revisions are uploaded whether or not the node is checked out and without
            // comparing hashes, so this test has to come before the CheckedOut check.
            if (IsShelveRevision(node))
            {
                LogDebugMessage("Data will be uploaded {0}", chgPathResolver, node);
                totalSize += ciData.Size;
                fileToUpload.Add(node);
                return;
            }

            if (!node.CheckedOut)
            {
                LogDebugMessage("Node won't be uploaded: {0}", chgPathResolver, node);
                return;
            }

            // An added file is always uploaded. Otherwise its data is sent only when the local
            // hash differs from the hash in the node's revision info.
            if (IsCoFileDataNeeded(ciData, node))
            {
                LogDebugMessage("Data will be uploaded {0}", chgPathResolver, node);
                totalSize += ciData.Size;
                fileToUpload.Add(node);
            }
            else
                LogDebugMessage("Hash didn't change, won't upload {0}", chgPathResolver, node);
        }

        /// <summary>
        /// PromoteCopiedToCheckoutShelveRevisions sets the branch id to -1 on copied nodes, so
        /// those nodes are treated as shelve revisions here.
        /// </summary>
        static bool IsShelveRevision(TreeChangedNode node)
        {
            return node.RevInfo.BranchId < 0;
        }

        static bool IsCoFileDataNeeded(ClientCheckinItemData ciData, TreeChangedNode node)
        {
            if (node.Added)
                return true;

            return node.RevInfo.Hash != ciData.Hash;
        }

        static void LogDebugMessage(
            string message,
            ICheckinChangedPathResolver chgPathResolver,
            TreeChangedNode node)
        {
            // Checking the level first avoids resolving the client path when debug logging is off.
            if (!mLog.IsDebugEnabled())
                return;
            mLog.DebugFormat(message, chgPathResolver.GetClientPath(node));
        }

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
