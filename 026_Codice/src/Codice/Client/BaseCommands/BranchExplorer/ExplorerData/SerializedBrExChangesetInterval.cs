using System;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A merge interval as read from a stream: the Guids of its changesets, resolved later.
    /// </summary>
    public class SerializedBrExChangesetInterval
    {
        public Guid InitialChangesetGuid;
        public Guid FinalChangesetGuid;
    }
}
