/*
 * Builds the relevance checker for a workspace, binding an IIsRelevantNewChange to that
 * workspace's client path.
 */
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    public class BuildWorkspacekIsRelevantNewChange : IBuildIsRelevantNewChange
    {
        IIsRelevantNewChange IBuildIsRelevantNewChange.Build(WorkspaceInfo wkInfo)
        {
            return IsRelevantNewChange.BuildForWorkspace(wkInfo.ClientPath);
        }
    }
}
