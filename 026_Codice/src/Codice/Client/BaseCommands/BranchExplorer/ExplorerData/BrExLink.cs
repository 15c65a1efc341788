using System;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A merge link of the branch explorer, from a source changeset to a destination changeset,
    /// with the interval it takes when it is an interval merge (null otherwise).
    /// </summary>
    public class BrExLink
    {
        public Guid Guid { get; set; }
        public BrExChangeset SourceChangeset { get; protected set; }
        public BrExChangeset DestinationChangeset { get; protected set; }
        public BrExChangesetInterval MergeInterval { get; protected set; }

        public static class LinkSerializationBuilder
        {
            public static void FillReferences(
                BrExLink link,
                BrExChangeset source,
                BrExChangeset destination,
                BrExChangesetInterval mergeInterval)
            {
                link.SourceChangeset = source;
                link.DestinationChangeset = destination;
                link.MergeInterval = mergeInterval;
            }
        }
    }
}
