// Stand-in for the version-control server's part in reading a check-in's changed tree: the serialized tree leaves it
// to the server which nodes to build (SerializedTreeChangedNode.SetNodeCreator); these are 026's own changed and
// moved tree nodes, so that moves are linked to their other half as the client links them.
using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace CodiceServer
{
    class ChangedNodeCreator : SerializedTreeChangedNode.ITreeChangedNodeCreator
    {
        public ChangedNode CreateTreeChangedNode(string name, RevisionInfo revInfo, TreeNodeStatus status)
        {
            return new TreeChangedNode(name, revInfo, status);
        }

        public ChangedNode CreateTreeMovedNode(string name, RevisionInfo revInfo, TreeNodeStatus status)
        {
            return new TreeMovedNode(name, revInfo, status);
        }
    }
}
