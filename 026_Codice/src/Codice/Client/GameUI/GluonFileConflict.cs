/*
 * Immutable record of a file conflict: mount, source and base revisions, and server path. ItemId
 * reads through to the base revision, so with a null base it throws NullReferenceException.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.GameUI
{
    public class GluonFileConflict
    {
        public long ItemId { get { return Base.ItemId; } }

        public readonly MountPointWithPath Mount;
        public readonly RevisionInfo Source;
        public readonly RevisionInfo Base;

        public readonly string CmPath;

        public GluonFileConflict(
            MountPointWithPath mount, RevisionInfo srcRev, RevisionInfo baseRev, string cmPath)
        {
            Mount = mount;
            Source = srcRev;
            Base = baseRev;
            CmPath = cmPath;
        }
    }
}
