/*
 * Orders the nodes reachable through Ancestors from a starting node by their longest distance from
 * it. GetSortedNodes walks breadth-first, giving each newly met ancestor its successor's weight
 * plus one. When an already weighted node is reached by a longer path, GraphBalance raises it and
 * pushes the increase on to its known ancestors. The result is every weighted node, sorted by
 * WeightComparer over those weights.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Annotate
{
    public class AnnotateGraph
    {
        public static List<AnnotateNode> GetSortedNodes(AnnotateNode node)
        {
            // A null start yields an empty list; otherwise the start node has weight 0 and every
            // other node gets at least 1.
            if (node == null)
                return new List<AnnotateNode>();

            // Example: start A with ancestors B and C, where B also has ancestor C. A gives B and
            // C weight 1; dequeuing B offers C weight 2, GraphBalance raises C to 2, so C ends two
            // steps from A.
            Dictionary<AnnotateNode,int> weights = new Dictionary<AnnotateNode, int>();
            Queue<AnnotateNode> queue = new Queue<AnnotateNode>();
            WeightComparer comparer = new WeightComparer(weights);
            weights.Add(node,0);
            queue.Enqueue(node);

            //keep queue sorted until the left part of the tree or until the last node
            bool sortPending = false;
            while (queue.Count > 0)
            {
                AnnotateNode currentNode = queue.Dequeue();
                if (currentNode.Ancestors == null)//path reaches its end
                    continue;

                int newWeight;
                if (!weights.TryGetValue(currentNode,out newWeight))
                    continue;
                newWeight++;

                foreach (AnnotateNode ancestor in currentNode.Ancestors)
                {
                    if (weights.ContainsKey(ancestor))
                    {
                        sortPending = GraphBalance(ancestor, weights, newWeight) ? true : sortPending;
                        continue;
                    }

                    weights.Add(ancestor, newWeight);
                    queue.Enqueue(ancestor);
                }

                // After the first rebalance the remaining queue is re-sorted on every pass, so the
                // next nodes are expanded in comparer order using their updated weights.
                if (sortPending && queue.Count > 1)
                {
                    List<AnnotateNode> nodes = new List<AnnotateNode>(queue);
                    nodes.Sort(comparer);
                    queue = new Queue<AnnotateNode>(nodes);
                }
            }

            List<AnnotateNode> orderedNodes = new List<AnnotateNode>(weights.Keys); 
            orderedNodes.Sort(comparer);

            return orderedNodes;	
        }

        //corrects the node weight and its ancestors according to
        //the current path
        static bool GraphBalance(AnnotateNode node,
            Dictionary<AnnotateNode,int> weights, int newWeight)
        {
            int weight;
            if (!weights.TryGetValue(node,out weight))
                weight = 0;

            // Returns false with no change when the offered weight is not larger, so the caller's
            // sort flag is set only by a real raise.
            if (weight>=newWeight)
                return false;

            weights[node] = newWeight;

            if (node.Ancestors == null)//path reaches its end
                return true;

            Queue<AnnotateNode> queue = new Queue<AnnotateNode>();
            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                AnnotateNode currentNode = queue.Dequeue();
                if (currentNode.Ancestors == null)//path reaches its end
                    continue;

                if (!weights.TryGetValue(currentNode, out weight))
                    weight = 0;

                weight++;

                foreach (AnnotateNode ancestor in currentNode.Ancestors)
                {
                    // Only ancestors that already have a weight are raised; an ancestor not yet
                    // met belongs to a node the main walk has not dequeued, and it reads the
                    // raised weight then. queue.Contains keeps a node from being queued twice.
                    if (weights.ContainsKey(ancestor) && weights[ancestor]<weight)
                    {
                        weights[ancestor] = weight;
                        if (!queue.Contains(ancestor))
                        {
                            queue.Enqueue(ancestor);
                        }
                    }
                }
            }

            return true;
        }
    }
}
