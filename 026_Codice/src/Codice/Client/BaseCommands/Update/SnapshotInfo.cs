/*
 * Plain holder pairing a changeset id with a repository info.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Update
{
    internal class SnapshotInfo
    {
        internal long ChangesetId;
        internal RepositoryInfo RepInfo;
    }
}
