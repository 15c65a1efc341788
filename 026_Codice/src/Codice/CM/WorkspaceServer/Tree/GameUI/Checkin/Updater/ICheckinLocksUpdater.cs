using Codice.Client.Commands.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.Checkin.Updater
{
    /// <summary>
    /// Decides, while the checked-in changes are cleaned, which files stay checked out to keep
    /// their locks.
    /// </summary>
    public interface ICheckinLocksUpdater
    {
        bool KeepFileCheckedOut(TreeChangedNode chg);
    }
}
