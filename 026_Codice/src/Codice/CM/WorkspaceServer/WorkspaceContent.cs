/*
 * Groups what is read from one workspace's stored files: the workspace tree, the changed tree, the
 * transformer rules and the loaded changeset id.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer
{
    internal class WorkspaceContent
    {
        internal WorkspaceTreeNode WkTree;
        internal TreeChangedNode ChgTree;
        internal List<ExtendedTransformerRule> TransformerRules;
        internal long LoadedChangesetId;
    }
}
