/*
 * Creates an IIsRelevantNewChange tied to the given workspace's information.
 */
using Codice.CM.Common;

namespace Codice.Client.Common.FsNodeReaders
{
    public interface IBuildIsRelevantNewChange
    {
        IIsRelevantNewChange Build(WorkspaceInfo wkInfo);
    }
}
