/*
 * Tree contract that exposes its nodes and their count and filters them with a Filter over named
 * columns.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTree
    {
        int GetNodesCount();
        List<IPlasticTreeNode> GetNodes();

        void Filter(Filter filter, List<string> columnNames);
    }
}
