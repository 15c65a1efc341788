/*
 * Maps a path to a full repository path through the mount, falling back to the finder's own path
 * for the item when the mapped path does not hold it.
 */
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
 public class RebasePathResolver
 {
  public RebasePathResolver(MergePathResolver.IPathFinder finder,
   MountPointWithPath mount)
  {
   mFinder = finder;
   mMount = mount;
  }

  internal string CalculatePath(string path, object itemId)
  {
   return GetValidPath(path, itemId);
  }

  /// <summary>
  /// The mounted path is kept only if the finder confirms it belongs to this item; otherwise the
  /// finder's stored path for the item is returned.
  /// </summary>
  string GetValidPath(string path, object itemId)
  {
   path = mMount.GetFullCmPath(path);

   if (mFinder.IsValidPathForItem(path, itemId))
    return path;

   return mFinder.GetItemPath(itemId);
  }

  MountPointWithPath mMount;
  MergePathResolver.IPathFinder mFinder;
 }
}
