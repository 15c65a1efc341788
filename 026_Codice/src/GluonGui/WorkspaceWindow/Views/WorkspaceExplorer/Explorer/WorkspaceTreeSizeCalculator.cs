/*
 * Computes directory sizes for a workspace by combining the local configuration tree with the file
 * system and file status. FillSizeCache first walks directories breadth first through a queue,
 * sizing controlled files, adding nodes for uncontrolled disk entries and pushing each non-empty
 * directory on a stack; it then pops the stack to sum each directory from its children. Sizes are
 * written both onto the nodes and into the SizeCache, and any exception becomes a message returned
 * alongside whatever the cache already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.Common.Threading;
using static PlasticGui.Plastic;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class WorkspaceTreeSizeCalculator
    {
        public static CalculatedSizes CalculateSizeCacheForWorkspaceTree(
            WorkspaceInfo wkInfo,
            StatusLoader statusLoader,
            bool bExcludePrivateSizes,
            FsReader fsReader)
        {
            long start = Environment.TickCount;

            string exceptionMessage = null;
            SizeCache sizeCache = new SizeCache();

            // The tree is fetched outside the try block, so a failure here propagates to the
            // caller instead of becoming the returned message.
            ConfigurationTreeNode tree = API.GetLocalConfigurationTree(wkInfo);

            try
            {
                FillSizeCache(wkInfo.ClientPath, tree, statusLoader,
                    bExcludePrivateSizes, fsReader, sizeCache);
            }
            catch (Exception e)
            {
                exceptionMessage = ExceptionsHandler.GetCorrectExceptionMessage(e);
            }

            mLog.DebugFormat("Retrieved the size for {0} directories and {1} modified files " +
                "in {2} ms.", sizeCache.DirectorySizesCount, sizeCache.FileSizesCount,
                Environment.TickCount - start);

            return new CalculatedSizes(sizeCache, exceptionMessage);
        }

        static void FillSizeCache(
            string wkPath,
            ConfigurationTreeNode tree,
            StatusLoader statusLoader,
            bool bExcludePrivateSizes,
            FsReader fsReader,
            SizeCache sizeCache)
        {
            // If the directory is empty and there is no need to consider the private children size, we 
            // don't need to go further.
            if (!tree.HasChildren && bExcludePrivateSizes)
            {
                sizeCache.SaveDirectorySize(tree, 0);
                return;
            }

            Queue<DirWithPath> dirsToProcessContent = new Queue<DirWithPath>();
            dirsToProcessContent.Enqueue(new DirWithPath(wkPath, tree));

            // Directories are pushed in breadth-first order, so every subdirectory sits above its
            // parent and is popped and sized first; the parent's sum then reads children whose
            // sizes are already set.
            Stack<ConfigurationTreeNode> dirsToProcessSize = new Stack<ConfigurationTreeNode>();

            while (dirsToProcessContent.Count > 0)
            {
                DirWithPath dir = dirsToProcessContent.Dequeue();

                Dictionary<string, FsNode> fsChildren = null;

                // This is used to get the private children size and to iterate through all the remaining files
                // that are not controlled.
                if (AreFsNodesChildrenNeeded(dir.Node, statusLoader, bExcludePrivateSizes))
                    fsChildren = fsReader.GetNodesHashed(dir.Path);

                // fsChildren stays null when no listing is read, and the helpers below then fall
                // back to reading each modified file on its own.
                if (dir.Node.HasChildren)
                {
                    // This runs before the private pass because it removes every controlled name
                    // from fsChildren, leaving only entries the tree does not know.
                    ProcessControlledChildren(dir, statusLoader, bExcludePrivateSizes, sizeCache, fsChildren, dirsToProcessContent);
                }

                if (!bExcludePrivateSizes && fsChildren != null && fsChildren.Count > 0)
                    ProcessPrivateChildren(dir, fsChildren, dirsToProcessContent);

                // This is the case of a directory with no children.
                if (!dir.Node.HasChildren)
                {
                    // HasChildren is read again after ProcessPrivateChildren may have added nodes
                    // to this directory.
                    SaveDirectorySize(dir.Node, 0, sizeCache);
                    continue;
                }

                dirsToProcessSize.Push(dir.Node);
            }

            // Once we have all the sizes for each file, we can process each directory size
            // we need, side by side with its children.
            while (dirsToProcessSize.Count > 0)
            {
                ConfigurationTreeNode dirNode = dirsToProcessSize.Pop();
                SaveDirectorySize(dirNode, CalculateDirectorySize(dirNode.Children), sizeCache);
            }
        }

        /// <summary>
        /// The size is stored twice, on the node itself and in the cache, so the two stay in step.
        /// </summary>
        static void SaveDirectorySize(ConfigurationTreeNode node, long Size, SizeCache sizeCache)
        {
            node.SetCalculatedSize(Size);
            sizeCache.SaveDirectorySize(node, Size);
        }

        static void ProcessPrivateChildren(
            DirWithPath dir, Dictionary<string, FsNode> fsChildren,
            Queue<DirWithPath> dirsToProcessContent)
        {
            PrivateConfigurationTreeNode theNode;
            foreach (FsNode fsChild in fsChildren.Values)
            {
                // Each remaining disk entry becomes a private node attached under the current
                // directory, and private subdirectories are queued so their contents are listed
                // and sized too.
                theNode = new PrivateConfigurationTreeNode(dir.Node.Mount, fsChild, dir.Path);
                dir.Node.AddChild(theNode);

                if (!theNode.IsDirectory)
                    continue;

                dirsToProcessContent.Enqueue(new DirWithPath(Path.Combine(dir.Path, fsChild.Name), theNode));
            }
        }

        static void ProcessControlledChildren(
            DirWithPath dir,
            StatusLoader statusLoader,
            bool bExcludePrivateSizes,
            SizeCache sizeCache,
            Dictionary<string, FsNode> fsChildren,
            Queue<DirWithPath> dirsToProcessContent)
        {
            foreach (ConfigurationTreeNode child in dir.Node.Children)
            {
                if (!child.IsDirectory)
                {
                    CalculateControlledFileSize(dir.Path, child, statusLoader, fsChildren, sizeCache);

                    // Removing the name marks the entry as controlled, so ProcessPrivateChildren
                    // does not add a second node for it.
                    if (fsChildren != null)
                        fsChildren.Remove(child.Name);

                    continue;
                }

                if (fsChildren != null)
                    fsChildren.Remove(child.Name);

                // With private sizes excluded, an empty controlled directory is final at zero and
                // is never queued.
                if (bExcludePrivateSizes && !child.HasChildren)
                {
                    SaveDirectorySize(child, 0, sizeCache);
                    continue;
                }

                dirsToProcessContent.Enqueue(new DirWithPath(Path.Combine(
                    dir.Path, child.Name), child));
            }
        }

        /// <summary>
        /// Pairs a tree node with the absolute disk path built up during the walk from the
        /// workspace root.
        /// </summary>
        class DirWithPath
        {
            internal readonly string Path;
            internal readonly ConfigurationTreeNode Node;

            internal DirWithPath(string path, ConfigurationTreeNode node)
            {
                Path = path;
                Node = node;
            }
        }

        static void CalculateControlledFileSize(
            string parentPath,
            ConfigurationTreeNode node,
            StatusLoader statusLoader,
            Dictionary<string, FsNode> fsChildren,
            SizeCache sizeCache)
        {
            // Files whose status is neither changed nor checked out take the revision size, or 0
            // without revision info, and are not stored in the file cache; a null status falls
            // through to reading the disk.
            if (ShouldGetSizeFromRevisionInfo(node, statusLoader))
            {
                node.SetCalculatedSize(node.RevInfo == null ? 0 : node.RevInfo.Size);
                return;
            }

            long size = GetModifiedFileSize(parentPath, node, fsChildren);

            node.SetCalculatedSize(size);
            sizeCache.SaveFileSize(node, size);
        }

        static long GetModifiedFileSize(
            string parentPath, ConfigurationTreeNode node, Dictionary<string, FsNode> fsChildren)
        {
            // With a listing, a file missing from it counts as 0 rather than triggering a direct
            // read.
            if (fsChildren != null)
            {
                FsNode fsNode;
                if (!fsChildren.TryGetValue(node.Name, out fsNode))
                    return 0;

                return fsNode.Size;
            }

            string path = Path.Combine(parentPath, node.Name);

            long size;
            // A failed read logs the error and the file counts as 0; the -1 from
            // TryGetSizeFromFileSystem is not used.
            if (!TryGetSizeFromFileSystem(path, out size))
                return 0;

            return size;
        }

        /// <summary>
        /// Example with private sizes excluded: a directory with 11 changed or checked-out files
        /// exceeds MODIFIED_THRESHOLD of 10 and is listed once; with 10 or fewer, each modified
        /// file is read on its own through FileInfo.
        /// </summary>
        static bool AreFsNodesChildrenNeeded(
            ConfigurationTreeNode node, StatusLoader statusLoader, bool bExcludePrivateSizes)
        {
            if (!bExcludePrivateSizes)
                return true;

            if (!node.HasChildren)
                return false;

            return GetCheckedOutOrModifiedChildrenCount(node.Children, statusLoader) > MODIFIED_THRESHOLD;
        }

        static long CalculateDirectorySize(List<ConfigurationTreeNode> children)
        {
            long size = 0;
            // Sums whatever each child reports, which includes private nodes added during the
            // walk.
            foreach (ConfigurationTreeNode child in children)
                size += child.GetSize();
            return size;
        }

        static int GetCheckedOutOrModifiedChildrenCount(
            List<ConfigurationTreeNode> children,
            StatusLoader statusLoader)
        {
            int modifiedCount = 0;

            foreach (ConfigurationTreeNode child in children)
            {
                if (child.IsDirectory)
                    continue;

                // Directories and files with no status are skipped, so only files known to be
                // changed or checked out are counted.
                LocalConfigurationNodeStatus fileStatus = statusLoader.GetStatus(child);
                if (fileStatus == null)
                    continue;

                if (!fileStatus.IsChanged && !fileStatus.IsCheckedOut)
                    continue;

                modifiedCount++;
            }
            return modifiedCount;
        }

        static bool ShouldGetSizeFromRevisionInfo(ConfigurationTreeNode node, StatusLoader statusLoader)
        {
            LocalConfigurationNodeStatus status = statusLoader.GetStatus(node);
            return status != null && !status.IsChanged && !status.IsCheckedOut;
        }

        static bool TryGetSizeFromFileSystem(string path, out long size)
        {
            try
            {
                // FileInfo.Length throws when the file is missing or inaccessible, which lands in
                // the catch below.
                FileInfo fInfo = new FileInfo(path);
                size = fInfo.Length;
                return true;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("There was an error retrieving the size of '{0}': {1}",
                    path, ex.Message);
                mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }
            size = -1;
            return false;
        }

        /// <summary>
        /// Number of changed or checked-out files a directory must exceed before its disk listing
        /// is read when private sizes are excluded.
        /// </summary>
        const int MODIFIED_THRESHOLD = 10;

        static readonly ILog mLog = LogManager.GetLogger("SizeCalculator");
    }
}
