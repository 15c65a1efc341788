using System;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A link as read from a stream: its changesets are known by Guid until the changesets are
    /// read and LinkSerializationBuilder fills the references.
    /// </summary>
    public class SerializedBrExLink : BrExLink
    {
        public Guid SourceChangesetGuid { get; set; }
        public Guid DestinationChangesetGuid { get; set; }
        public SerializedBrExChangesetInterval SerializedMergeInterval { get; set; }
    }
}
