/*
 * Callback signature that receives a single WorkspaceInfo and returns nothing.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public delegate void WorkspaceDelegate(WorkspaceInfo workspace);
}
