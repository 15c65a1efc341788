namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// The kinds of differences the user asked a diff to show.
    /// </summary>
    public class DiffSelectedUserChanges
    {
        public bool bAdded;
        public bool bChanged;
        public bool bDeleted;
        public bool bMoved;
    }
}
