/*
 * Callback signature for a workspace change, receiving the old and the new WorkspaceInfo.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public delegate void WorkspaceChangedDelegate(WorkspaceInfo oldWk, WorkspaceInfo newWk);
}
