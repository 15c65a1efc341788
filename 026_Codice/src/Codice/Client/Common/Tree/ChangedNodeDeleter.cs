using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

using Codice.Client.Commands.Tree;

namespace Codice.Client.Common.Tree
{
  /// <summary>
  /// Removes a deleted node and its changed descendants from a pending-change tree, keeping move
  /// sources and turning nodes that cannot simply be dropped into deletions.
  /// </summary>
  public static class ChangedNodeDeleter
  {
    public static void Delete( TreeChangedNode deleted )
    {
      if ( !deleted.HasChildren )
      {
        DeleteNode( deleted, deleted );
        return;
      }

      Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();
      Stack<TreeChangedNode> stack = new Stack<TreeChangedNode>();
      queue.Enqueue( deleted );

      TreeChangedNode node;
      while ( queue.Count > 0 )
      {
        node = queue.Dequeue();

        // Children are walked from the end so RemoveChildAt(i) does not shift the indexes still to
        // be visited. Children that are plain tree nodes carry no change and are dropped.
        for ( int i = node.ChildrenCount - 1; i >= 0; i-- )
        {
          TreeNode child = node.GetChildAt( i );

          TreeChangedNode childChanged = child as TreeChangedNode;

          if ( childChanged == null )
          {
            node.RemoveChildAt( i );
            continue;
          }

          // Move sources are left in place, because they belong to a move whose destination lies
          // elsewhere.
          if ( childChanged.MovedSrc )
            continue;

          queue.Enqueue( childChanged );
        }

        // here all children has been solved
        if ( !node.HasChildren )
        {
          DeleteNode( node, deleted );
          continue;
        }

        // otherwise it is necessary to deleted children first, so
        // if a file has a child and is replaced, the change to the file will
        // be overwritten by the directory content
        stack.Push( node );
      }

      // Nodes still holding children are handled deepest first, from the stack in reverse of
      // breadth-first order. By the time a parent is handled, its descendants are already
      // resolved.
      while ( stack.Count > 0 )
      {
        node = stack.Pop();

        DeleteNode( node, deleted );
      }
    }

    static void DeleteNode( TreeChangedNode node, TreeChangedNode deletedRoot )
    {
      if ( node.MovedSrc )
        return;

      if ( !CanBeRemoved( node, deletedRoot ) )
      {
        ConvertToDeleted( node );
        return;
      }

      if ( !node.MovedDst )
      {
        node.Parent.RemoveChildByReference( node );
        return;
      }

      TreeMovedNode movedDst = (TreeMovedNode)node;
      TreeMovedNode movedSrc = movedDst.GetSource();

      // If the source lies under a deleted parent or inside the subtree being deleted, the move
      // and its deletion cancel out. Both ends are removed and any now-empty deleted ancestors of
      // the source are pruned.
      if ( movedSrc.Parent.Deleted || IsUnderDeleted( movedSrc, deletedRoot ) )
      {
        // All source parents are deleted so a move deleting
        // the destination means ignoring the whole operation
        TreeChangedNode movedSrcParent = movedSrc.Parent;
        TreeChangedNode movedDstParent = movedDst.Parent;
        movedSrcParent.RemoveChildByReference( movedSrc );
        movedDstParent.RemoveChildByReference( movedDst );
        RemovedUnneededDeleted( movedSrcParent );
        return;
      }

      // in any other case the move must be converted to a delete
      ConvertToDeleted( movedDst );
    }

    static bool CanBeRemoved( TreeChangedNode node, TreeChangedNode deletedRoot )
    {
      if ( node.HasChildren )
        return false;

      // Added or copied nodes have no stored counterpart, so dropping them loses nothing.
      if ( node.SimpleCopied || node.Added )
        return true;

      // Descendants are removed because the deleted root already covers them. Only the root itself
      // may need to stay as a delete.
      if ( node != deletedRoot )
        return true;

      // if node is deleted due to a parent delete, it is still not
      // removed if the parent was a move destination... so if the item
      // was moved somewhere, we are not going to try to remove that node.
      // We should remove the source.

      // other special case to be checked is if the node is double deleted
      // because the move is actually a move + delete of source

      if ( !node.MovedDst )
        return IsAlreadyDeleted( node );

      TreeMovedNode source = ((TreeMovedNode)node).GetSource();

      if ( source == null )
        throw new NotSupportedException(
          string.Format( "The move source cannot be null for {0}",
          node.GetCmPath() ) );

      // A moved root can be dropped only when its source's parent is deleted, since that delete
      // already removes the item.
      return source.Parent.Deleted;
    }

    static void ConvertToDeleted( TreeChangedNode node )
    {
      if ( node.Deleted )
        return;

      if ( node.MovedDst )
      {
        TreeMovedNode movedDst = (TreeMovedNode)node;
        TreeMovedNode movedSrc = movedDst.GetSource();

        if ( movedSrc == null )
          throw new NotSupportedException(
            string.Format( "The move source cannot be null for {0}",
            node.GetCmPath() ) );

        TreeChangedNode movedDstParent = movedDst.Parent;
        TreeChangedNode movedSrcParent = movedSrc.Parent;
        // The move destination is replaced by a plain changed node placed at the source's
        // location, under the source's name, so that the delete applies to the item's original
        // path.
        node = TreeMovedNodeConverter.ConvertMovedToNormalChangedNode(movedDst);

        // it is not enough with copying the name in the converter
        // name is used to calculate the Id on creation so if it
        // is copied like this other problems arise (when adding
        // to a parent it is necessary to rethink the id again)
        node.Name = movedSrc.Name;

        movedDstParent.RemoveChildByReference(movedDst);
        movedSrcParent.RemoveChildByReference(movedSrc);
        movedSrcParent.AddChildWithoutChecks(node);
      }

      // Any replaced revision and file-system protection are restored before the node is marked
      // deleted.
      RestoreReplaceRev( node );
      RestoreReplaceFsProtection( node );

      node.Status = TreeNodeStatus.Deleted;
      node.CheckedOut = false;

      // When the same item is already deleted under another name in this parent, only one delete
      // is kept. The copy with children wins, and children are merged when both have some.
      TreeChangedNode brother = GetDeletedBrotherByItem( node );

      if ( brother == null )
        return;

      if ( !brother.HasChildren )
      {
        mLog.ErrorFormat(
          "The item {0} under '{1}' is deleted twice (name '{2}' and '{3}'). " +
          "Deleted at '{2}' without children is omitted",
          node.ItemId, node.Parent.GetCmPath(), brother.Name, node.Name );

        brother.Parent.RemoveChildByReference( brother );
      }
      else if ( !node.HasChildren )
      {
        mLog.ErrorFormat(
          "The item {0} under '{1}' is deleted twice (name '{2}' and '{3}'). " +
          "Deleted at '{3}' without children is omitted",
          node.ItemId, node.Parent.GetCmPath(), brother.Name, node.Name );

        node.Parent.RemoveChildByReference( node );
      }
      else
      {
        mLog.ErrorFormat(
          "The item {0} under '{1}' is deleted twice (name '{2}' and '{3}'). " +
          "Children are combined at '{3}' and '{2} is omitted.",
          node.ItemId, node.Parent.GetCmPath(), brother.Name, node.Name );

        CombineChildren( node, brother.Children );
        brother.Parent.RemoveChildByReference( brother );
      }
    }

    static void CombineChildren( TreeChangedNode node, System.Collections.IEnumerable oldDeletedChildren )
    {
      if ( oldDeletedChildren == null )
        return;

      TreeChangedNode existing;

      // Children of a discarded duplicate are moved over. Matching double deletes are merged
      // recursively, and other conflicts are logged and both kept.
      foreach ( TreeChangedNode child in oldDeletedChildren )
      {
        existing = GetChildByItem( node, child.ItemId );

        if ( existing == null )
        {
          node.AddChild( child );
          continue;
        }

        if ( existing.Deleted && child.Deleted )
        {
          CombineChildren( existing, child.Children );
          mLog.DebugFormat(
            "The item {0} is deleted twice at '{1}' & '{2}'. Omitted '{2}'.",
            existing.ItemId, existing.GetCmPath(), child.GetCmPath() );
          continue;
        }
        mLog.ErrorFormat(
          "There are 2 different changes for item {0} (at '{1}' & '{2}').",
          existing.ItemId, existing.GetCmPath(), child.GetCmPath() );
        node.AddChild( child );
      }
    }

    static bool IsUnderDeleted(TreeChangedNode node, TreeChangedNode deletedRoot)
    {
      for ( ; node != null; node = node.Parent )
      {
        if ( node == deletedRoot )
          return true;
      }

      return false;
    }

    static void RestoreReplaceFsProtection( TreeChangedNode node )
    {
      if ( !node.IsReplacedFsProtection )
        return;

      node.ItemFSProtection = node.ReplacedFsProtection;
      node.CleanReplacedFsProtection();
    }

    static void RestoreReplaceRev( TreeChangedNode node )
    {
      if ( !node.Replaced )
        return;

      node.UpdateRevisionInfo( node.ReplacedRevInfo );
      node.SetAsReplaced( null );
    }

    /// <summary>
    /// Removes deleteds that has no children (including them) to its root.
    /// </summary>
    static void RemovedUnneededDeleted( TreeChangedNode node )
    {
      TreeChangedNode parent;

      // Walks up the tree, removing empty deleted nodes whose parent is also deleted. It stops at
      // the first node that is not deleted or has children, at a parent that is not deleted, or at
      // the root.
      for ( ; node != null; node = parent )
      {
        if ( !node.Deleted || node.HasChildren )
          return;

        parent = node.Parent;

        if ( parent == null )
          return;

        if ( !parent.Deleted )
          return;

        parent.RemoveChildByReference( node );
      }
    }

    static bool IsAlreadyDeleted( TreeChangedNode node )
    {
      TreeChangedNode brother = GetDeletedBrotherByItem( node );

      if ( brother == null )
        return false;

      mLog.ErrorFormat(
        "The item {0} under '{1}' is deleted twice (name '{2}' and '{3}'). " +
        "Deleted at '{3}' without children is omitted",
        node.ItemId, node.Parent.GetCmPath(), brother.Name, node.Name );

      return true;
    }

    static TreeChangedNode GetDeletedBrotherByItem( TreeChangedNode node )
    {
      TreeChangedNode deleted;

      // Compares ItemId with Equals, because the id is an object and == would compare references.
      foreach ( TreeNode changedNode in node.Parent.Children )
      {
        if ( changedNode == node )
          continue;

        deleted = changedNode as TreeChangedNode;

        if ( deleted == null || !deleted.Deleted )
          continue;

        if ( deleted.ItemId.Equals( node.ItemId ) )
          return deleted;
      }

      return null;
    }

    static TreeChangedNode GetChildByItem( TreeChangedNode node, object itemId )
    {
      TreeChangedNode result;

      foreach ( TreeNode child in node.Children )
      {
        result = child as TreeChangedNode;

        if ( child.ItemId.Equals( itemId ) )
          return result;
      }

      return null;
    }

    static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger( "TreeOperations" );
  }
}
