/*
 * Pairs up the two ends of each move in a changed tree. CheckChangedNode records every moved node
 * by item id, either as a move source or as a destination. ResolveMoveReferences must run after
 * all nodes have been checked, and links each source with the destination of the same item id, in
 * both directions.
 */
using System.Collections;

using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Serialization
{
    public class MovedReferencesBuilder
    {
        public void CheckChangedNode(ChangedNode node)
        {
            if (!node.Moved)
                return;

            if (node.MovedSrc)
            {
                // A later node with the same item id replaces the earlier one.
                mMovedSrcNodes[node.RevInfo.ItemId] = node;
            }

            if (node.MovedDst)
            {
                mMovedDstNodes[node.RevInfo.ItemId] = node;
            }
        }

        public void ResolveMoveReferences()
        {
            foreach (DictionaryEntry entry in mMovedSrcNodes)
            {
                IMovedNode srcMovedNode = mMovedSrcNodes[entry.Key] as IMovedNode;
                // The Hashtable indexer returns null for a missing key, and the as cast returns
                // null for nodes that do not implement IMovedNode.
                IMovedNode dstMovedNode = mMovedDstNodes[entry.Key] as IMovedNode;

                // A move with no matching counterpart is left unlinked.
                if (srcMovedNode == null ||
                    dstMovedNode == null)
                    continue;

                srcMovedNode.SetMoveReference(dstMovedNode);

                dstMovedNode.SetMoveReference(srcMovedNode);
            }
        }

        public interface IMovedNode
        {
            void SetMoveReference(IMovedNode reference);
        }

        Hashtable mMovedSrcNodes = new Hashtable();
        Hashtable mMovedDstNodes = new Hashtable();
    }
}
