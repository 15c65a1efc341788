/*
 * Turns computed change dependencies into a two-level display tree. Each change becomes a root,
 * and its dependencies become leaf children under it. The roots are exposed through IPlasticTree,
 * and Filter leaves the tree as it is.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class DependencyTree : IPlasticTree
    {
        int IPlasticTree.GetNodesCount()
        {
            return mNodes.Count;
        }

        List<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            // Returns the internal list itself, so callers that modify it change the tree.
            return mNodes;
        }

        void IPlasticTree.Filter(
            PlasticGui.Filter filter,
            List<string> columnNames)
        {
            // actually, do nothing
        }

        /// <summary>
        /// Keeps input order. For example, [A→{B, C}, D→{}] yields roots A and D; A gets children B
        /// and C, both with parent A, and D gets none. Dependencies of dependencies are not
        /// expanded.
        /// </summary>
        public static DependencyTree Build(IList<ChangeDependencies<ChangeInfo>> dependencies)
        {
            List<IPlasticTreeNode> nodes = new List<IPlasticTreeNode>();

            foreach (ChangeDependencies<ChangeInfo> changeDependency in dependencies)
            {
                // The root is created before its children so they can hold a reference to it as
                // their parent.
                DependencyNode dependencyNode = new DependencyNode(changeDependency.Change, null);
                dependencyNode.SetChildren(BuildChildren(changeDependency.Dependencies, dependencyNode));
                nodes.Add(dependencyNode);
            }

            return new DependencyTree(nodes);
        }

        static List<DependencyNode> BuildChildren(IList<ChangeInfo> dependencies, DependencyNode parent)
        {
            List<DependencyNode> result = new List<DependencyNode>();

            foreach (ChangeInfo dependency in dependencies)
            {
                DependencyNode dependencyNode = new DependencyNode(dependency, parent);
                result.Add(dependencyNode);
            }

            return result;
        }

        DependencyTree(List<IPlasticTreeNode> nodes)
        {
            mNodes = nodes;
        }

        List<IPlasticTreeNode> mNodes;
    }
}
