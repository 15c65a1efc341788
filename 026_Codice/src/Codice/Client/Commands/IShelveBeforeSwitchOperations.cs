/*
 * Contract for the pending-change steps around a switch: shelve, undo and apply local changes,
 * each for one workspace.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IShelveBeforeSwitchOperations
    {
        void ApplyLocalChanges(WorkspaceInfo wkInfo);
        void ShelvePendingChanges(WorkspaceInfo wkInfo);
        void UndoPendingChanges(WorkspaceInfo wkInfo);
    }
}
