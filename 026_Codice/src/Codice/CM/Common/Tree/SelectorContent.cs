/*
 * Pairs a TreeNode tree with a changeset id in one serializable object.
 */
using System;

using Codice.CM.Common;

namespace Codice.CM.Common.Tree
{

    [Serializable]
    public class SelectorContent
    {
        public TreeNode Tree;
        public Int64 ChangesetId;
    }
}
