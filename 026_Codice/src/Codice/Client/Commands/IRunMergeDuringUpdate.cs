/*
 * Callback that IPlasticSCCAPI.Update takes as its merge controller. It receives the workspace,
 * the merge source and the mount.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public interface IRunMergeDuringUpdate
    {
        void ProcessMerge(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPointWithPath mount);
    }
}
