/*
 * Coordinates two kinds of transaction. A server transaction is a Guid stored in the current call
 * context, which is then committed or rolled back on one repository server and cleared. A
 * workspace transaction is a lock of a given scope (global, main or single) taken through
 * WorkspaceLock. Committing it saves the workspace tree, and rolling it back clears the tree
 * caches. Commit and rollback always release the lock they match, even when saving fails. A
 * single-operation commit or rollback leaves the tree alone while a main transaction is held, so
 * the main transaction decides for all the work inside it.
 */
using System;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class TransactionManager : ITransactionManager
    {
        TransactionManager()
        {
        }

        public static ITransactionManager Get()
        {
            if (mInstance == null)
                mInstance = new TransactionManager();
            return mInstance;
        }

        /// <summary>
        /// Sets up a default user in the call context if none is there, then makes a new Guid the
        /// current transaction; later commit or rollback calls read it from that context.
        /// </summary>
        public Guid CreateServerTransaction()
        {
            if (!CmCallContext.Current.IsInitializedWithUser())
                CmConnection.Get().InitCallContextWithDefaultUser();

            Guid newId = Guid.NewGuid();
            CmCallContext.Current.SetCurrentTransaction(newId);
            return newId;
        }

        public void CreateMainWorkspaceTransaction(WorkspaceInfo wkInfo, LockingOperationType lockOperation)
        {
            WorkspaceLock.LockWorkspace(wkInfo, WorkspaceLockTypes.MainOperation, lockOperation);
        }

        public bool ExistsGlobalWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            return WorkspaceLock.AreAllLocksHeld(wkInfo, WorkspaceLockTypes.GlobalOperation);
        }

        public bool ExistsMainWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            return WorkspaceLock.AreAllLocksHeld(wkInfo, WorkspaceLockTypes.MainOperation);
        }

        public bool ExistsAnyWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            return WorkspaceLock.IsAnyLockHeld(wkInfo,
                WorkspaceLockTypes.GlobalOperation |
                WorkspaceLockTypes.MainOperation |
                WorkspaceLockTypes.SingleOperation);
        }

        /// <summary>
        /// The finally block releases the main lock even when saving the tree throws, so a failed
        /// commit still frees the workspace.
        /// </summary>
        public void CommitMainWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            try
            {
                DoCommitWorkspaceTransaction(wkInfo);
            }
            finally
            {
                WorkspaceLock.UnlockWorkspace(wkInfo, WorkspaceLockTypes.MainOperation);
            }
        }

        public void RollbackMainWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            try
            {
                DoRollbackWorkspaceTransaction(wkInfo);
            }
            finally
            {
                WorkspaceLock.UnlockWorkspace(wkInfo, WorkspaceLockTypes.MainOperation);
            }
        }

        public void CreateWorkspaceTransaction(WorkspaceInfo wkInfo, LockingOperationType lockOperation)
        {
            WorkspaceLock.LockWorkspace(wkInfo, WorkspaceLockTypes.SingleOperation, lockOperation);
        }

        /// <summary>
        /// The commit always runs before the transaction data is cleared. If the commit throws,
        /// CleanTransaction is skipped.
        /// </summary>
        public void CommitServerTransaction(string repserver)
        {
            CommitRepServer(repserver);
            CleanTransaction();
        }

        public void CommitWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            try
            {
                // While a main transaction is held, this nested commit saves nothing and only
                // releases its single-operation lock. The enclosing main commit saves the tree
                // later.
                if (ExistsMainWorkspaceTransaction(wkInfo))
                    return;

                DoCommitWorkspaceTransaction(wkInfo);
            }
            finally
            {
                WorkspaceLock.UnlockWorkspace(wkInfo, WorkspaceLockTypes.SingleOperation);
            }
        }

        public void RollbackServerTransaction(string repserver)
        {
            // With no call context there is no transaction to roll back, so both the server
            // rollback and the cleanup are skipped.
            if (CmCallContext.Current.Get() == null)
                return;

            RollbackRepServer(repserver);
            CleanTransaction();
        }

        public void RollbackWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            try
            {
                // As with commit, a held main transaction makes this nested rollback a no-op apart
                // from releasing the single-operation lock.
                if (ExistsMainWorkspaceTransaction(wkInfo))
                    return;

                DoRollbackWorkspaceTransaction(wkInfo);
            }
            finally
            {
                WorkspaceLock.UnlockWorkspace(wkInfo, WorkspaceLockTypes.SingleOperation);
            }
        }

        public void LockWorkspace(WorkspaceInfo wkInfo, LockingOperationType lockOperation)
        {
            WorkspaceLock.LockWorkspace(wkInfo, WorkspaceLockTypes.GlobalOperation, lockOperation);
        }

        public void UnlockWorkspace(WorkspaceInfo wkInfo)
        {
            WorkspaceLock.UnlockWorkspace(wkInfo, WorkspaceLockTypes.GlobalOperation);
        }

        /// <summary>
        /// Failures are only logged, so rolling back never throws. In every case the current
        /// transaction is cleared and the context that was saved at the start is put back.
        /// </summary>
        void RollbackRepServer(string repserver)
        {
            if (string.IsNullOrEmpty(repserver))
                return;
            if (CmCallContext.Current.Get() == null)
                return;

            // The context is captured before the remote call so the finally block can restore it
            // after the transaction is cleaned.
            CmCallContext callContext = CmCallContext.Current.Get();
            Guid currentTransaction = CmCallContext.Current.GetCurrentTransaction();

            try
            {
                IRepositoryHandler repHandler = CmConnection.Get().GetRepositoryHandler(repserver);

                repHandler.RepRollbackTransaction(currentTransaction);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred trying to rollback transaction {0} at server {1}. Skipping server. {2}",
                    currentTransaction.ToString(),
                    repserver,
                    ex.Message);
            }
            finally
            {
                CmCallContext.Current.CleanCurrentTransaction();
                CmCallContext.Current.Set(callContext);
            }
        }

        void CleanTransaction()
        {
            CmCallContext.Current.CleanTransactionData();
        }

        void CommitRepServer(string repserver)
        {
            if (string.IsNullOrEmpty(repserver))
                return;
            if (CmCallContext.Current.Get() == null)
                return;

            CmCallContext callContext = CmCallContext.Current.Get();
            Guid currentTransaction = CmCallContext.Current.GetCurrentTransaction();

            // An implicit transaction has nothing explicit to commit, so the method logs and
            // returns without contacting the server and without running the finally cleanup below.
            if (currentTransaction == Constants.IMPLICIT_TRANSACTION)
            {
                mLog.ErrorFormat("There is no explicit transaction to rollback at server {0}.",
                    repserver);
                return;
            }

            try
            {
                IRepositoryHandler repHandler = CmConnection.Get().GetRepositoryHandler(repserver);

                repHandler.RepCommitTransaction(currentTransaction);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred trying to commit transaction {0} at server {1}. Skipping server. {2}",
                    currentTransaction.ToString(),
                    repserver,
                    ex.Message);

                // Unlike rollback, a commit failure is rethrown, wrapped in a CmException that
                // carries the original message.
                throw new CmException(ex, "COMMIT_FAILED_AND_ROLLBACK", ex.Message);
            }
            finally
            {
                CmCallContext.Current.CleanCurrentTransaction();
                CmCallContext.Current.Set(callContext);
            }
        }

        /// <summary>
        /// Saves the workspace's cached tree. A failure is logged with its stack trace and
        /// rethrown, so callers decide what to do, while their finally blocks still release the
        /// lock.
        /// </summary>
        void DoCommitWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            try
            {
                // The resolved-branch cache is disabled before saving, in both commit and
                // rollback.
                WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo).
                    DisableResolverdBranchCache();

                WorkspaceTreeCache.GetWorkspaceTree(wkInfo).Save();
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("An error occurred trying to save tree for workspace {0}. {1}",
                    wkInfo.ClientPath, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Nothing is saved here. The tree caches and tree revision caches are cleared through
        /// calls that take no workspace argument.
        /// </summary>
        void DoRollbackWorkspaceTransaction(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            WorkingBranchResolverProvider.GetWorkingBranchResolver(wkInfo).
                DisableResolverdBranchCache();

            WorkspaceTreeCache.CleanTrees();
            TreeRevisionInfoCacheFactory.ClearAll();
        }

        static readonly ILog mLog = LogManager.GetLogger("Transactions");

        static ITransactionManager mInstance;
    }
}
