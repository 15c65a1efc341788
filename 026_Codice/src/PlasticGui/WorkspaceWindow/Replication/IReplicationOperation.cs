namespace PlasticGui.WorkspaceWindow.Replication
{
    /// <summary>
    /// The replica in progress, as the window's progress panel sees it: cancel it, or after a
    /// failure skip the failed branch or retry it with new data.
    /// </summary>
    public interface IReplicationOperation
    {
        void Cancel();

        void Skip();

        void Retry(BranchReplicationData replicationData);

        bool IsSkipOptionAvailable();
    }
}
