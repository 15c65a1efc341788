/*
 * Copies into a result tree the nodes of a changed tree that match one selected workspace path,
 * together with every ancestor they need. Moves and deletes pull in dependencies: a moved
 * destination brings its source along, while a moved source or a delete that holds one needs the
 * destination among the selected paths. Any broken rule either throws or, when errors are ignored,
 * adds an ItemError to the shared list and skips the node. Nodes that fail a move check after
 * being copied are pruned again, along with the empty ancestors left behind. Build can be called
 * once per path on the same instance, and nodes already in the result are reused.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.Tree.Changes
{
 internal class ChangesTreeBuilder
 {
  /// <summary>
  /// Only changedTree is asserted; ignoredErrors must be a list whenever bIgnoreErrors is true,
  /// since errors are then appended to it.
  /// </summary>
  internal ChangesTreeBuilder(
   TreeChangedNode resultTree, TreeChangedNode changedTree,
   bool bRecursive, System.Collections.IList cmPaths,
   bool bIgnoreErrors, List<ItemError> ignoredErrors)
  {
   CmAssert.AssertIsNotNull(changedTree);
   mResultTree = resultTree;
   mChangedTree = changedTree;
   mbRecursive = bRecursive;
   mCmPaths = cmPaths;
   mbIgnoreErrors = bIgnoreErrors;
   mIgnoredErrors = ignoredErrors;
  }

  internal void Build(string cmPath)
  {
   // For the root path only recursive mode copies anything; non-recursive "/" leaves the result
   // unchanged.
   if (cmPath == "/")
   {
    if (mbRecursive)
    {
     mLog.Debug("Processing recursive children");
     AddChildren(mResultTree, mChangedTree, cmPath, false);
    }

    return;
   }

   string parentCmPath = WorkspacePath.GetParentDirectory(cmPath);
   TreeChangedNode changedParent =
    TreeWalker.GetNodeForPath(parentCmPath, mChangedTree) as TreeChangedNode;

   // A missing or childless parent falls back to alternative nodes for the path before the path is
   // reported as having no change.
   if (changedParent == null || !changedParent.HasChildren)
   {
    if (BuildFromAlternatives(cmPath))
     return;

    mLog.ErrorFormat("Changed parent node not found for {0}", parentCmPath);

    if (!mbIgnoreErrors)
     throw BuildNotChangeError(cmPath);

    mIgnoredErrors.Add(
     new ItemError(cmPath, BuildNotChangeError(cmPath)));

    return;
   }

   string itemName = WorkspacePath.GetItemName(cmPath);
   bool bFound = false;

   // Every child whose name matches is processed, not only the first, so more than one node with
   // the same name may be copied.
   foreach (TreeChangedNode child in changedParent.Children)
   {
    if (!PathHelper.IsSameName(child.Name, itemName))
     continue;

    bFound = true;
    ProcessChangedChild(cmPath, child);
   }

   if (bFound)
    return;

   if (BuildFromAlternatives(cmPath))
    return;

   if (!mbIgnoreErrors)
    throw BuildNotChangeError(cmPath);

   mIgnoredErrors.Add(new ItemError(cmPath, BuildNotChangeError(cmPath)));
  }

  /// <summary>
  /// Returns true when at least one alternative exists, after each of them has been processed.
  /// </summary>
  bool BuildFromAlternatives(string cmPath)
  {
   IList<TreeChangedNode> alternatives =
    TreeChangedNodeFinder.GetAlternativesForCmPath(cmPath, mChangedTree);

   if (alternatives == null || alternatives.Count == 0)
    return false;

   foreach (TreeChangedNode alternative in alternatives)
    ProcessChangedChild(cmPath, alternative);

   return true;
  }

  void ProcessChangedChild(string cmPath, TreeChangedNode changedChild)
  {
   // A deleted directory is skipped whole when any move source inside it points to a destination
   // outside the selection.
   if (changedChild.Deleted && !CheckDeleteContentDependencies(cmPath, changedChild))
    return;

   TreeChangedNode resultNode = AddNodeToResult(
    changedChild, false, true, cmPath);

   if (resultNode == null)
    return;

   // The cloned node stays in the result only if its move counterpart could be linked or its
   // destination is selected; otherwise it and its emptied ancestors are removed.
   if (resultNode.Moved &&
       !FillMoveInfo(
        (TreeMovedNode)resultNode, cmPath, (TreeMovedNode)changedChild, true))
   {
    CleanNotValidNode(resultNode);
    return;
   }

   // Children are copied in recursive mode only, and never under a deleted node or a move source.
   if (resultNode.Deleted || resultNode.MovedSrc)
    return;

   if (!mbRecursive)
    return;

   AddChildren(resultNode, changedChild, cmPath, true);
  }

  bool CheckDeleteContentDependencies(string nodeCmPath, TreeChangedNode node)
  {
   List<TreeMovedNode> moveSrcs = FindMoveSrcsInside(node);
   bool bResult = true;

   foreach (TreeMovedNode moveSrc in moveSrcs)
   {
    string destinationCmPath = moveSrc.GetDestination().GetCmPath();

    if (IsPathIncluded(destinationCmPath))
     continue;

    if (!mbIgnoreErrors)
     throw new CmClientException(
      "CHANGE_MUST_BE_SELECTED", nodeCmPath, destinationCmPath);

    mIgnoredErrors.Add(
        new ItemError(
            nodeCmPath,
            new CmClientException(
                "CHANGE_MUST_BE_SELECTED", nodeCmPath, destinationCmPath)));

    bResult = false;
   }

   return bResult;
  }

  /// <summary>
  /// Breadth-first search over the descendants; the starting node itself is not checked, and the
  /// search stops where a child has no children.
  /// </summary>
  static List<TreeMovedNode> FindMoveSrcsInside(TreeChangedNode node)
  {
   List<TreeMovedNode> moveSrcs = new List<TreeMovedNode>();

   if (!node.HasChildren)
    return moveSrcs;

   Queue<TreeChangedNode> nodesToExplore = new Queue<TreeChangedNode>();
   nodesToExplore.Enqueue(node);

   while (nodesToExplore.Count > 0)
   {
    TreeChangedNode exploringNode = nodesToExplore.Dequeue();

    foreach (TreeChangedNode child in exploringNode.Children)
    {
     if (child.MovedSrc)
      moveSrcs.Add((TreeMovedNode)child);

     if (!child.HasChildren)
      continue;

     nodesToExplore.Enqueue(child);
    }
   }

   return moveSrcs;
  }

  /// <summary>
  /// Depth-first copy of the whole subtree; the dependency flag controls only whether a moved
  /// destination's source ancestors are checked, since each child is added with dependency checking
  /// off.
  /// </summary>
  void AddChildren(
   TreeChangedNode resultNode, TreeChangedNode changedNode,
   string cmPath, bool bCheckMvParentDependencies)
  {
   if (!changedNode.HasChildren)
    return;

   foreach (TreeChangedNode child in changedNode.Children)
   {
    string childCmPath = WorkspacePath.CombineCmPath(cmPath, child.Name);

    TreeChangedNode resultChild = AddResultChild(
     resultNode, child, false, childCmPath);

    if (resultChild == null)
     continue;

    if (resultChild.Moved &&
        !FillMoveInfo((TreeMovedNode)resultChild, childCmPath,
         (TreeMovedNode)child, bCheckMvParentDependencies))
    {
     CleanNotValidNode(resultChild);
     continue;
    }

    AddChildren(resultChild, child, childCmPath, bCheckMvParentDependencies);
   }
  }

  /// <summary>
  /// After removing the node, climbs and removes each ancestor that is Normal, childless and not a
  /// replaced file-system protection; the top node, which has no parent, is never removed. Example:
  /// removing c from /a/b/c where a and b are Normal and otherwise empty removes b, then a.
  /// </summary>
  void CleanNotValidNode(TreeChangedNode node)
  {
   TreeChangedNode parent = node.Parent;
   parent.RemoveChild(node);

   node = parent;

   while (node.Parent != null)
   {
    if (!node.Normal)
     return;

    if (node.HasChildren)
     return;

    if (node.IsReplacedFsProtection)
     return;

    parent = node.Parent;
    parent.RemoveChild(node);
    node = parent;
   }
  }

  bool FillMoveInfo(
   TreeMovedNode resultNode, string resultNodeCmPath,
   TreeMovedNode changedNode, bool bCheckParentDependencies)
  {
   // For a move destination the source node is copied with its ancestors, and the two result nodes
   // are linked to each other in both directions.
   if (resultNode.MovedDst)
   {
    TreeMovedNode resultParentOrigin = (TreeMovedNode)AddNodeToResult(
     changedNode.GetSource(), false, bCheckParentDependencies,
     resultNodeCmPath);

    if (resultParentOrigin == null)
     return false;

    resultNode.SetMoveReference(resultParentOrigin);
    resultParentOrigin.SetMoveReference(resultNode);
    return true;
   }

   // For a move source nothing is copied; only its destination path has to be among the selected
   // paths.
   string destinationCmPath = changedNode.GetDestination().GetCmPath();

   if (IsPathIncluded(destinationCmPath))
    return true;

   Exception error =
    new CmClientException(
     "DESTINATION_MUST_BE_CHECKEDIN",
     resultNodeCmPath, destinationCmPath);

   if (!mbIgnoreErrors)
    throw error;

   mIgnoredErrors.Add(new ItemError(resultNodeCmPath, error));
   return false;
  }

  TreeChangedNode AddNodeToResult(
   TreeChangedNode node, bool bCheckNodeDependencies,
   bool bCheckParentDependencies, string chgCmPath)
  {
   // A null node arises when a move destination has no source.
   if (node == null)
   {
    if (!mbIgnoreErrors)
     throw new ArgumentNullException("node");

    mIgnoredErrors.Add(
     new ItemError(chgCmPath, new ArgumentNullException("node")));
    return null;
   }

   TreeChangedNode nodeParent = node.Parent;

   // A node without a parent is the tree root and maps to the result root.
   if (nodeParent == null)
    return mResultTree;

   TreeChangedNode resultNodeParent = AddParentToResult(
    nodeParent, bCheckParentDependencies, chgCmPath);

   if (resultNodeParent == null)
    return null;

   return AddResultChild(resultNodeParent, node, bCheckNodeDependencies, chgCmPath);
  }

  TreeChangedNode AddParentToResult(
   TreeChangedNode parent, bool bCheckDependencies, string chgCmPath)
  {
   if (parent.Parent == null)
    return mResultTree;

   // Ancestors below the root are stacked bottom-up and popped top-down, so each result parent
   // exists before its child is added.
   Stack<TreeChangedNode> parentsStack = new Stack<TreeChangedNode>();

   while (parent.Parent != null)
   {
    parentsStack.Push(parent);
    parent = parent.Parent;
   }

   TreeChangedNode resultParent = mResultTree;

   while (parentsStack.Count > 0)
   {
    resultParent = AddResultChild(
     resultParent, parentsStack.Pop(),
     bCheckDependencies, chgCmPath);

    if (resultParent == null)
     return null;
   }

   return resultParent;
  }

  bool IsPathIncluded(string cmPath)
  {
   // In recursive mode a path counts as included when it lies inside any selected path; otherwise
   // it must equal a selected path.
   foreach (string cmPathToSearch in mCmPaths)
   {
    if (mbRecursive)
    {
     if (PathHelper.IsContainedOn(cmPath, cmPathToSearch))
      return true;
    }
    else if (PathHelper.IsSameCleanPath(cmPathToSearch, cmPath))
    {
     return true;
    }
   }

   return false;
  }

  TreeChangedNode AddResultChild(
   TreeChangedNode resultParent, TreeChangedNode changedNode,
   bool bCheckDependencies, string chgCmPath)
  {
   // An existing node is returned without any dependency check, which keeps repeated Build calls
   // from adding duplicates.
   TreeChangedNode existentChild =
    (TreeChangedNode)mResultTreeFinder.FindChild(resultParent, changedNode);

   if (existentChild != null)
    return existentChild;

   // A moved destination may be added as an ancestor only when its own path is selected.
   if (bCheckDependencies && changedNode.MovedDst)
   {
    string destinationCmPath = changedNode.GetCmPath();

    if (!IsPathIncluded(destinationCmPath))
    {
     Exception error =
      new CmClientException(
       "CHANGE_MUST_BE_SELECTED", chgCmPath, destinationCmPath);

     if (!mbIgnoreErrors)
      throw error;

     mIgnoredErrors.Add(new ItemError(chgCmPath, error));
     return null;
    }
   }

   // The result holds clones, so later pruning never touches the changed tree.
   TreeChangedNode newNode = TreeChangedNodeCloner.CloneNode(changedNode);
   mResultTreeFinder.AddChild(resultParent, newNode);
   return newNode;
  }

  static Exception BuildNotChangeError(string cmPath)
  {
   return new Exception(WorkspaceServerLocalization.GetString(
    WorkspaceServerLocalization.Name.NotChange, cmPath));
  }

  TreeChangedNode mResultTree;
  TreeChangedNode mChangedTree;
  TreeNodeFinder mResultTreeFinder = new TreeNodeFinder();
  bool mbRecursive;
  bool mbIgnoreErrors;
  System.Collections.IList mCmPaths;
  List<ItemError> mIgnoredErrors;
  static readonly ILog mLog = LogManager.GetLogger("BuildChangesTreeForPath");
 }
}
