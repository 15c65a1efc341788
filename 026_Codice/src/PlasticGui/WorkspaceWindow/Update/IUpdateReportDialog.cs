namespace PlasticGui.WorkspaceWindow.Update
{
    /// <summary>
    /// The dialog that lists an update's report; Reload reads it again after a selective update.
    /// </summary>
    public interface IUpdateReportDialog
    {
        void Reload();
    }
}
