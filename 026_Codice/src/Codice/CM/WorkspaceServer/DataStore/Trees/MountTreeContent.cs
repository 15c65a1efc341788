/*
 * Pairs a mount's tree with a list of its xlink nodes, which starts empty.
 */
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.DataStore.Trees
{
    public class MountTreeContent<T>
    {
        public T Tree;
        public IList<T> XlinkNodes = new List<T>();
    }
}
