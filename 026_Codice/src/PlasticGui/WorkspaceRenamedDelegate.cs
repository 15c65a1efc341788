/*
 * Callback signature for a workspace rename, receiving the old name and the renamed workspace's
 * WorkspaceInfo.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public delegate void WorkspaceRenamedDelegate(string oldName, WorkspaceInfo workspace);
}
