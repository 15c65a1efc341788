namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    /// <summary>
    /// A run of changesets of the explorer tree: Root is its first changeset and
    /// ConnectionChangeset the changeset of another path it starts from (null when it starts from
    /// none). Paths are laid out by their connection's time, then by their root's
    /// (ChangesetPathDateComparer).
    /// </summary>
    public class BrExChangesetPath
    {
        public BrExChangesetPath()
        {
        }

        public BrExChangesetPath(BrExChangeset root, BrExChangeset connectionChangeset)
        {
            Root = root;
            ConnectionChangeset = connectionChangeset;
        }

        public BrExChangeset Root { get; set; }
        public BrExChangeset ConnectionChangeset { get; set; }
    }
}
