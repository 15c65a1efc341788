using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Annotate
{
    /// <summary>
    /// Orders annotate nodes by their weight (distance from the annotated revision), lightest
    /// first, so a revision comes after all of its descendants.
    /// </summary>
    internal class WeightComparer : IComparer<AnnotateNode>
    {
        internal WeightComparer(Dictionary<AnnotateNode, int> weights)
        {
            mWeights = weights;
        }

        public int Compare(AnnotateNode x, AnnotateNode y)
        {
            return mWeights[x].CompareTo(mWeights[y]);
        }

        readonly Dictionary<AnnotateNode, int> mWeights;
    }
}
