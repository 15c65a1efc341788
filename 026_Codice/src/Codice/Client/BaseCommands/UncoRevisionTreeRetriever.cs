/*
 * Fetches the recursive revision tree of an item at the mount's loaded changeset, with cloaking
 * rules applied. A permission error returns a placeholder node instead of failing.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.Client.Common.Cloaked;
using Codice.Client.Commands;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    internal static class UncoRevisionTreeRetriever
    {
        internal static TreeNode GetRevisionTree(
            string repMountPath,
            RepositoryInfo repInfo,
            RevisionInfo revInfo,
            long loadedCset,
            string cmPath,
            IItemHandler itemHandler,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            RevSpec revSpec = new RevSpec();
            revSpec.itemId = revInfo.ItemId;
            // The item is resolved at the changeset the mount has loaded, not at the revision's
            // own changeset.
            revSpec.changesetNumber = loadedCset;

            try
            {
                return CloakedTreeRetriever.GetRevisionTree(
                    repMountPath,
                    repInfo,
                    revSpec,
                    cmPath,
                    TreeOptions.Recursive,
                    itemHandler,
                    cloakedRulesLoader);
            }
            catch (CmSecurityException ex)
            {
                // Lacking permissions is logged, and a node with an empty name and the original
                // revision info is returned, so callers get a tree instead of an exception.
                mLog.InfoFormat("No permissions retrieving revision tree for revid:{0}." +
                    "Error: {1}",
                    revInfo.Id, ex.Message);

                return new TreeNode(
                    string.Empty, revInfo);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("unco");
    }
}
