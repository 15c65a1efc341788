namespace Codice.Client.Commands
{
    /// <summary>
    /// short-backed; None is 3, not 0.
    /// </summary>
    public enum MergeContributorType : short
    {
        KeepSource = 0,
        KeepDestination = 1,
        MergeContributors = 2,
        None = 3
    }
}
