/*
 * Contract that returns the head revision for a given revision under a mount point.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands.Mount
{
    public interface IRevisionHeadResolver
    {
        RevisionInfo GetHeadRevision(MountPointWithPath mountPoint, RevisionInfo revInfo);
    }
}
