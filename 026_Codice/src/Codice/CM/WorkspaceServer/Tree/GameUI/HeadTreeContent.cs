/*
 * Pairs a tree of type T with the list of xlinks resolved while building it; the list starts
 * empty.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Mount;

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    internal class HeadTreeContent<T>
    {
        internal T Tree;
        internal IList<XlinkInfo> Xlinks = new List<XlinkInfo>();
    }
}
