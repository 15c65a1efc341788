/*
 * Puts a merge's add, delete and move differences in an order in which each one can be applied, by
 * applying them for real through abstract hooks and recording the order that works. The public
 * GetSortedOperations passes the three lists to
 * ComplexDependenciesChecker.ProcessComplexDependencies, with this object as the deleted-source
 * checker. That call returns a queue of operations plus a set of delayed operations. The private
 * overload wraps the work in InitializeApplication and FinalizeApplication, drains the main queue,
 * then adds the delayed operations and drains again. Failed operations are retried until a whole
 * pass over what remains makes no progress, and any leftovers raise a CmException that lists each
 * one with its error.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common.Merge.Dependencies;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.CM.Common.Merge
{
    /// <summary>
    /// Subclasses supply the actual delete, add and move steps, the path text used in logs and
    /// errors, the setup and teardown around a run, and the deleted-source test.
    /// </summary>
    public abstract class DependenciesChecker :
        ComplexDependenciesChecker.IDeletedSourceChecker
    {
        public abstract bool IsSourceUnderDeleted(
            DiffMoved move, Difference deleted);

        public List<Difference> GetSortedOperations(MergeTreeResult merges)
        {
            // Takes the three lists straight from the merge result, so their contents decide
            // everything that gets sorted.
            return GetSortedOperations(
                merges.AddsToApply,
                merges.DeletesToApply,
                merges.MovesToApply);
        }

        public List<Difference> GetSortedOperations(
            List<DiffChanged> adds,
            List<DiffChanged> deletes,
            List<DiffMoved> moves)
        {
            // The checker passes itself as the IDeletedSourceChecker, so the subclass's
            // IsSourceUnderDeleted takes part in building the queues.
            DependenciesOperations ops = ComplexDependenciesChecker.ProcessComplexDependencies(
                adds, deletes, moves, this);

            return GetSortedOperations(ops);
        }

        /// <summary>
        /// Dispatches on Status. Any other status, Changed included, returns false with a message
        /// instead of throwing, so the sort loop retries it like any other failed operation.
        /// </summary>
        protected bool ApplyOperation(Difference op, out string error)
        {
            switch (op.Status)
            {
                case Difference.DiffNodeStatus.Deleted:
                    return ApplyDelete(op, out error);
                case Difference.DiffNodeStatus.Moved:
                    return ApplyMove(op as DiffMoved, out error);
                case Difference.DiffNodeStatus.Added:
                    return ApplyAdd(op, out error);
                default:
                    error = "Not supported operation " + op.Status.ToString();
                    return false;
            }
        }

        /// <summary>
        /// Virtual. The default treats any operation still queued after the retry loop as fatal, so
        /// the caller gets either a complete order or an exception.
        /// </summary>
        protected virtual void ApplyAndSortOperations(
            Queue<Difference> operations, List<Difference> result)
        {
            TryToApplyAndSortOperations(operations, result);

            if (operations.Count == 0)
                return;

            throw BuildOperationsCannotBeAppliedError(operations);
        }

        /// <summary>
        /// Returns at once unless debug logging is on, so GetLogPath is only called when the
        /// message will actually be written.
        /// </summary>
        protected void LogApplyOperationError(
            string msgFormat,
            string path,
            string error)
        {
            if (!mLog.IsDebugEnabled())
                return;

            mLog.DebugFormat(msgFormat, GetLogPath(path), error);
        }

        protected void LogApplyMoveOperationError(
            string msgFormat,
            string srcPath,
            string dstPath,
            string error)
        {
            if (!mLog.IsDebugEnabled())
                return;

            mLog.DebugFormat(
                msgFormat,
                GetLogPath(srcPath),
                GetLogPath(dstPath),
                error);
        }

        protected abstract string GetLogPath(string path);

        /// <summary>
        /// Returns the xlink only for a difference that has no RevInfo and is a DiffXlinkChanged.
        /// Every other case gives null.
        /// </summary>
        protected Xlink GetDifferenceXlink(Difference add)
        {
            if (add.RevInfo != null)
                return null;

            DiffXlinkChanged xlinkAdd = add as DiffXlinkChanged;
            if (xlinkAdd == null)
                return null;

            return xlinkAdd.Xlink;
        }

        /// <summary>
        /// consecutiveFails counts failures since the last success, and the loop stops when that
        /// count equals the queue length, meaning every remaining operation has just failed once in
        /// a row. Example: with queue [A,B], A fails (fails=1, queue [B,A]), B succeeds (fails=0,
        /// result [B]), then A succeeds, giving result [B,A]. If A had failed again while alone,
        /// fails=1 would equal the count of 1 and A would stay queued.
        /// </summary>
        protected void TryToApplyAndSortOperations(Queue<Difference> operations, List<Difference> result)
        {
            int consecutiveFails = 0;
            while (operations.Count > 0 && consecutiveFails < operations.Count)
            {
                string error;
                Difference op = operations.Dequeue();

                if (ApplyOperation(op, out error))
                {
                    consecutiveFails = 0;
                    result.Add(op);
                    continue;
                }

                consecutiveFails++;
                operations.Enqueue(op);
            }
        }

        /// <summary>
        /// Runs ApplyOperation again on each leftover only to capture its current error text, so
        /// the subclass Try hooks run once more here. Each entry reads like: newline, M "src" "dst"
        /// - Error: "message".
        /// </summary>
        protected CmException BuildOperationsCannotBeAppliedError(Queue<Difference> notAppliedOperations)
        {
            string error;
            StringBuilder sb = new StringBuilder();
            foreach (Difference operation in notAppliedOperations)
            {
                sb.AppendLine();
                AppendOperationDescription(operation, sb);
                sb.Append(" - Error: ");
                ApplyOperation(operation, out error);
                sb.Append('"').Append(error).Append('"');
            }

            return new CmException(
                "MERGE_OPS_CANNOT_BE_APPLIED", sb.ToString());
        }

        void AppendOperationDescription(Difference op, StringBuilder sb)
        {
            sb.Append(GetDifferenceChar(op.Status));
            sb.Append(' ');

            // For moves, the source path comes before the destination, which is op.Path.
            if (op.Status == Difference.DiffNodeStatus.Moved)
                sb.Append('"').Append(GetLogPath(((DiffMoved)op).SrcPath)).Append('"').Append(' ');

            sb.Append('"').Append(GetLogPath(op.Path)).Append('"');
        }

        /// <summary>
        /// Gives the one-letter code used in the error listing. An unrecognised status shows as
        /// '?'.
        /// </summary>
        static char GetDifferenceChar(Difference.DiffNodeStatus status)
        {
            switch (status)
            {
                case Difference.DiffNodeStatus.Changed:
                    return 'C';
                case Difference.DiffNodeStatus.Added:
                    return 'A';
                case Difference.DiffNodeStatus.Deleted:
                    return 'D';
                case Difference.DiffNodeStatus.Moved:
                    return 'M';
                default:
                    return '?';
            }
        }

        List<Difference> GetSortedOperations(DependenciesOperations ops)
        {
            List<Difference> result = new List<Difference>();

            // When there is nothing to sort, the method returns an empty list without calling
            // InitializeApplication or FinalizeApplication.
            if (ops.Operations.Count == 0 && ops.DelayedOperations.Count == 0)
                return result;

            InitializeApplication();

            try
            {
                ApplyAndSortOperations(ops.Operations, result);

                // Delayed operations are queued only after the whole main queue has applied. If it
                // cannot, the first ApplyAndSortOperations throws and the delayed operations never
                // run.
                foreach (Difference op in ops.DelayedOperations)
                    ops.Operations.Enqueue(op);

                ApplyAndSortOperations(ops.Operations, result);
            }
            finally
            {
                // Runs even when unappliable operations cause a throw, so subclass teardown always
                // pairs with InitializeApplication.
                FinalizeApplication();
            }
            return result;
        }

        protected abstract void InitializeApplication();
        protected abstract void FinalizeApplication();

        /// <summary>
        /// Turns an exception from the hook into a false result with the exception message. A
        /// throwing delete is therefore requeued and retried instead of ending the sort.
        /// </summary>
        bool ApplyDelete(Difference op, out string error)
        {
            try
            {
                return TryApplyDelete(op, out error);
            }
            catch (Exception ex)
            {
                LogApplyOperationError(
                    "The delete operation for the item {0} cannot be applied. Error: {1}",
                    op.Path,
                    ex.Message);

                error = ex.Message;
                return false;
            }
        }

        bool ApplyAdd(Difference op, out string error)
        {
            try
            {
                return TryApplyAdd(op, out error);
            }
            catch (Exception ex)
            {
                LogApplyOperationError(
                    "The add operation for the item {0} cannot be applied. Error: {1}",
                    op.Path,
                    ex.Message);

                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uses the move-specific log so that both source and destination paths appear in the
        /// message.
        /// </summary>
        bool ApplyMove(DiffMoved op, out string error)
        {
            try
            {
                return TryApplyMove(op, out error);
            }
            catch (Exception ex)
            {
                LogApplyMoveOperationError(
                    "The move operation  {0} -> {1} cannot be applied. Error: {2}",
                    op.SrcPath, op.DstPath, ex.Message);

                error = ex.Message;
                return false;
            }
        }

        protected abstract bool TryApplyDelete(Difference op, out string error);

        protected abstract bool TryApplyAdd(Difference op, out string error);

        protected abstract bool TryApplyMove(DiffMoved op, out string error);

        /// <summary>
        /// Shared by every instance. Messages are written only at debug level, under the "Merge"
        /// logger.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
