using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Records nodes copied into the workspace as copied changes. As for an add, each path must
    /// have a branch to work on.
    /// </summary>
    internal class OpCopiedApplier
    {
        internal OpCopiedApplier(
            WorkspaceInfo wkInfo, IWorkingBranchIdResolver workingBranchResolver)
        {
            mWkInfo = wkInfo;
            mWorkingBranchResolver = workingBranchResolver;
        }

        internal void Apply(IList<WorkspaceTreeNode> copiedWkNodes)
        {
            WorkspaceTreeOperations wkTreeOp = new WorkspaceTreeOperationsCache().Get(mWkInfo);

            foreach (WorkspaceTreeNode copiedWkNode in copiedWkNodes)
            {
                CheckoutBranchChecker.CheckCheckoutBranchId(
                    mWorkingBranchResolver.GetWorkingBranchIdWithBranchExpansionByPath(
                        copiedWkNode.Name));

                wkTreeOp.CopyOnWk(copiedWkNode);
            }
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkingBranchIdResolver mWorkingBranchResolver;
    }
}
