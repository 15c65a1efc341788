namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// The changesets an interval merge takes, from InitialChangeset to FinalChangeset. Fields,
    /// not properties: the serializer fills them through out arguments.
    /// </summary>
    public class BrExChangesetInterval
    {
        public BrExChangeset InitialChangeset;
        public BrExChangeset FinalChangeset;
    }
}
