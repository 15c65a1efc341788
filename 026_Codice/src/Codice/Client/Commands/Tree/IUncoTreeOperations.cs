/*
 * Contract for reading the changes root and workspace nodes between AcquireWkReaderLock and
 * RelaseWkReaderLock, and undoing a change.
 */
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Commands.Tree
{
    public interface IUncoTreeOperations
    {
        void AcquireWkReaderLock();
        void RelaseWkReaderLock();
        TreeChangedNode GetInternalChgRoot();
        WorkspaceTreeNode GetInternalWorkspaceNodeFromCmPath(string cmPath);
        void UndoChanged(TreeChangedNode internalChgNode);
    }
}
