/*
 * Carries the checkbox state from an old configuration tree over to a newly built one. Copy walks
 * both trees level by level in lockstep. It pairs each old child with the first matching child of
 * the corresponding new node and only descends into pairs that matched, so a subtree missing from
 * either tree is skipped whole. The roots themselves are only used as starting points, and their
 * IsChecked is never copied.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;


namespace Codice.Client.GameUI.Explorer {

  public class ConfigurationTreeCheckboxes {

    public static void Copy(
        ConfigurationTreeNode oldTree,
        ConfigurationTreeNode newTree) {
      // With either tree missing there is nothing to copy.
      if ((oldTree == null) || (newTree == null)) return;

      Queue<ConfigurationTreeNode> oldToSearch = new Queue<ConfigurationTreeNode>();
      Queue<ConfigurationTreeNode> newToSearch = new Queue<ConfigurationTreeNode>();

      oldToSearch.Enqueue(oldTree);
      newToSearch.Enqueue(newTree);

      // Both queues are always enqueued in pairs, so they stay the same length and each dequeued
      // old node lines up with its matching new node.
      while (oldToSearch.Count > 0) {
        ConfigurationTreeNode oldNode = oldToSearch.Dequeue();
        ConfigurationTreeNode newNode = newToSearch.Dequeue();

        // A node without children on either side ends the walk down that branch.
        if ((oldNode.Children == null) ||
            (newNode.Children == null))
          continue;

        foreach (ConfigurationTreeNode oldChild in oldNode.Children) {
          ConfigurationTreeNode newChild = FindNode(oldChild, newNode.Children);

          if (newChild == null)
            continue;

          newChild.IsChecked = oldChild.IsChecked;

          oldToSearch.Enqueue(oldChild);
          newToSearch.Enqueue(newChild);
        }
      }
    }

    static ConfigurationTreeNode FindNode(
        ConfigurationTreeNode nodeToFind,
        List<ConfigurationTreeNode> nodes) {
      // Returns the first candidate that matches, so later duplicates are never paired.
      foreach (ConfigurationTreeNode node in nodes) {
        if (!IsSameNode(node, nodeToFind))
          continue;

        return node;
      }
      return null;
    }

    /// <summary>
    /// Copy passes the new node as x and the old node as y. Names must match and x needs a non-null
    /// mount equal to y's. Nodes with revision info match by ItemId. Otherwise both sides need an
    /// xlink with the same GUID, and anything else never matches.
    /// </summary>
    static bool IsSameNode(ConfigurationTreeNode x, ConfigurationTreeNode y) {
      if (x.Name != y.Name)
        return false;

      if (x.Mount == null)
        return false;

      if (!x.Mount.Equals(y.Mount))
        return false;

      if (x.RevInfo != null)
        return y.RevInfo != null && x.RevInfo.ItemId == y.RevInfo.ItemId;

      if (y.RevInfo != null)
        return false;

      if (x.Xlink != null)
        return y.Xlink != null && x.Xlink.GUID == y.Xlink.GUID;

      return false;
    }
  }
}
