namespace Codice.Client.Commands
{
    /// <summary>
    /// short-backed; None is 3, not 0. Merge, Srcchangeset and WithUncontrolled are other names
    /// for MergeContributors, KeepSource and MergeContributors.
    /// </summary>
    public enum MergeContributorType : short
    {
        KeepSource = 0,
        KeepDestination = 1,
        MergeContributors = 2,
        None = 3,
        Merge = MergeContributors,
        Srcchangeset = KeepSource,
        WithUncontrolled = MergeContributors
    }
}
