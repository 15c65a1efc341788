/*
 * Groups a merge result with its destination and ancestor trees.
 */
using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Merge
{
    public class CalculateMergeResult
    {
        public MergeResult Result;
        public TreeNode DstTree;
        public TreeNode AncestorTree;
    }
}
