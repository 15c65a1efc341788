using System;

namespace Codice.Client.BaseCommands.BranchExplorer
{
    /// <summary>
    /// A changeset as the branch explorer draws it: its number in the repository, its Guid (the
    /// key the explorer indexes changesets by) and its creation time (the order they are laid out
    /// in, see BrExChangesetDateComparer).
    /// </summary>
    public class BrExChangeset
    {
        public BrExChangeset()
        {
        }

        public BrExChangeset(long id, Guid guid, DateTime timeStamp)
        {
            Id = id;
            Guid = guid;
            TimeStamp = timeStamp;
        }

        public long Id { get; set; }
        public Guid Guid { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsRelevant { get; set; }

        public override string ToString()
        {
            return string.Format("cs:{0} ({1})", Id, Guid);
        }
    }
}
