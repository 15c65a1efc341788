/*
 * Three plain values, numbered zero to two: Pull, PullRemote, Push.
 */
namespace PlasticGui.WorkspaceWindow.Replication
{
    public enum ReplicationType
    {
        Pull,
        PullRemote,
        Push
    }
}
