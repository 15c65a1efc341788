/*
 * Represents one end of a move in the changed tree, linked to the node at the other end.
 */
using System;

using Codice.CM.Common;
using static Codice.CM.Common.Serialization.MovedReferencesBuilder;
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands.Tree
{
    [Serializable]
    public class TreeMovedNode : TreeChangedNode, IMovedNode
    {
        TreeMovedNode mMoveReference;

        public TreeMovedNode(string name, RevisionInfo revInfo, TreeNodeStatus status)
            : base(name, revInfo, status)
        {
        }

        public void SetMoveReference(IMovedNode reference)
        {
            mMoveReference = reference as TreeMovedNode;
        }

        /// <summary>
        /// A MovedSrc node is its own source; otherwise the linked node is returned. That link is
        /// null before SetMoveReference is called, or when the reference given was not a
        /// TreeMovedNode. GetDestination mirrors this for MovedDst.
        /// </summary>
        public TreeMovedNode GetSource()
        {
            if (Status == TreeNodeStatus.MovedSrc)
                return this;

            return mMoveReference;
        }

        public TreeMovedNode GetDestination()
        {
            if (Status == TreeNodeStatus.MovedDst)
                return this;

            return mMoveReference;
        }
    }
}
