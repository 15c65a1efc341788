/*
 * Bundles a tree, its changeset id and the root repository info into one object.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.Common.GameUI
{
    public class GameUITreeContent
    {
        public TreeNode Tree;
        public long ChangesetId;
        public RepositoryInfo RootRepInfo;
    }
}
