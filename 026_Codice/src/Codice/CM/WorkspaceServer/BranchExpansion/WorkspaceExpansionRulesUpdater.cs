/*
 * Stores a new working expansion rule for an xlink in the workspace tree. It converts the xlink's
 * CM path to a workspace path using the workspace's own directory separator. The write runs inside
 * a workspace transaction, which is opened here only when the caller has none.
 */
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer.BranchExpansion
{
    internal class WorkspaceExpansionRulesUpdater : XlinkBranchExpander.IExpansionRulesUpdater
    {
        internal WorkspaceExpansionRulesUpdater(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public void UpdateExpansionRule(
            string xlinkCmPath,
            ExpansionRule newRule)
        {
            // When a workspace transaction already exists, this call joins it and neither commits
            // nor rolls back, leaving the outcome to whoever opened it.
            bool isWorkspaceTransaction =
                TransactionManager.Get().ExistsAnyWorkspaceTransaction(mWkInfo);

            if (!isWorkspaceTransaction)
                TransactionManager.Get().CreateWorkspaceTransaction(
                    mWkInfo, LockingOperationType.WorkspaceTree);

            try
            {
                string xlinkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath,
                    xlinkCmPath,
                    WorkspacePath.GetDirectorySeparator(mWkInfo.ClientPath));

                GetWorkspaceTreeOperations().SetXlinkWorkingExpansionRule(
                    xlinkPath, newRule);

                if (!isWorkspaceTransaction)
                    TransactionManager.Get().CommitWorkspaceTransaction(mWkInfo);
            }
            catch
            {
                if (!isWorkspaceTransaction)
                    TransactionManager.Get().RollbackWorkspaceTransaction(mWkInfo);

                // Rethrowing after the rollback keeps the original exception and stack for the
                // caller.
                throw;
            }
        }

        WorkspaceTreeOperations GetWorkspaceTreeOperations()
        {
            // Created on first use and reused for later rule updates from the same updater.
            if (mWkTreeOperations == null)
                mWkTreeOperations = new WorkspaceTreeOperations(mWkInfo);

            return mWkTreeOperations;
        }

        WorkspaceInfo mWkInfo;

        WorkspaceTreeOperations mWkTreeOperations = null;
    }
}
