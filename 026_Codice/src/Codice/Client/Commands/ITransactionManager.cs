/*
 * Contract for transactions at three levels: workspace, main workspace and server. Workspace and
 * main workspace transactions are created with a LockingOperationType and ended by commit or
 * rollback on the same WorkspaceInfo. Server transactions are created without arguments and return
 * a Guid, but are committed or rolled back by repository server name. Workspaces can also be
 * locked and unlocked directly, and the Exists... queries report whether a global, main or any
 * transaction is open.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface ITransactionManager
    {
        void RollbackWorkspaceTransaction(WorkspaceInfo wkInfo);
        void CommitWorkspaceTransaction(WorkspaceInfo wkInfo);

        void LockWorkspace(
            WorkspaceInfo wkInfo,
            LockingOperationType lockOperation);

        void RollbackMainWorkspaceTransaction(WorkspaceInfo wkInfo);
        void CommitMainWorkspaceTransaction(WorkspaceInfo wkInfo);
        void CreateMainWorkspaceTransaction(
            WorkspaceInfo wkInfo,
            LockingOperationType lockOperation);

        void CreateWorkspaceTransaction(
            WorkspaceInfo wkInfo,
            LockingOperationType lockOperation);

        System.Guid CreateServerTransaction();
        void RollbackServerTransaction(string repserver);
        void CommitServerTransaction(string repserver);

        void UnlockWorkspace(WorkspaceInfo wkInfo);

        bool ExistsGlobalWorkspaceTransaction(WorkspaceInfo wkInfo);

        bool ExistsMainWorkspaceTransaction(WorkspaceInfo wkInfo);

        bool ExistsAnyWorkspaceTransaction(WorkspaceInfo wkInfo);
    }
}
