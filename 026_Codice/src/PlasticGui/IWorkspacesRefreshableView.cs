/*
 * Contract for a workspaces view that refreshes, with or without selecting a given WorkspaceInfo.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IWorkspacesRefreshableView
    {
        void RefreshAndSelect(WorkspaceInfo wkInfo);

        void Refresh();
    }
}
