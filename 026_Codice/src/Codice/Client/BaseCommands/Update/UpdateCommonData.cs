/*
 * Holds the shared state for one update run: flags, base path, workspace info, tree handler,
 * report, the server tree content and the work queue of directories. SetTreeContent must be
 * called, and WkInfo set, before the mount lookups or the UpdInfo and TransformerRules properties
 * are used, since they all read the stored tree content. Directory traversal goes through a FIFO
 * queue. Optional allow-lists limit which files and directories may be updated. A map of unloaded
 * paths lets a path, or any path below it, be rewritten to a new location.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.WorkspaceServer;
namespace Codice.Client.BaseCommands.Update
{
    internal class UpdateCommonData
    {
        /// <summary>
        /// The pending-directory queue is created empty here. The tree handler comes from the
        /// current connection, so a connection must already exist when this object is built.
        /// </summary>
        internal UpdateCommonData(string basepath, UpdateFlags flags,
            MessageManager msgManager, UpdateReport report)
        {
            Flags = flags;
            BaseUpdatePath = basepath;
            MessageManager = msgManager;
            mPendingDirectories = new Queue<UpdateNode>();
            Report = report;
            TreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
        }

        internal readonly string BaseUpdatePath;
        internal readonly UpdateFlags Flags;
        internal readonly MessageManager MessageManager;

        internal IWorkspaceTreeHandler TreeHandler;

        internal WorkspaceInfo WkInfo;

        /// <summary>
        /// Set only by SetTreeContent, from the changeset of the solved selector content.
        /// </summary>
        internal long UpdatedChangesetId;

        internal UpdateWorkspaceTree WkTree;

        internal UpdateReport Report;

        internal ReadOnlySetter ReadOnlySetter;

        internal Codice.CM.Common.Tree.TreeNode UpdInfo { get { return mTreeContent.Tree; } }

        internal IList<ExtendedTransformerRule> TransformerRules
        { get { return mTreeContent.TransformerRules; } }

        /// <summary>
        /// Storing the content and its changeset id together keeps UpdInfo, TransformerRules and
        /// UpdatedChangesetId consistent with one selector result.
        /// </summary>
        internal void SetTreeContent(TreeContent content)
        {
            mTreeContent = content;
            UpdatedChangesetId = content.ChangesetId;
        }

        /// <summary>
        /// The mount that contains BaseUpdatePath is resolved on the first call and cached in
        /// mBaseUpdateMount, so later calls reuse it. The client path is first converted to a
        /// repository path relative to the workspace root.
        /// </summary>
        internal MountPoint GetBaseUpdateMount()
        {
            if (mBaseUpdateMount == null)
            {
                MountPointResolver resolver = new MountPointResolver(
                    mTreeContent.GetMountPoints(), mTreeContent.TransformerRules,
                    mTreeContent.GetUnresolvedXlinks(),
                    RepositorySpecResolverProvider.Get());

                MountPointWithPath mount = resolver.GetMountPointFromPath(
                    WorkspacePath.ClientToCM(BaseUpdatePath, WkInfo.ClientPath));

                mBaseUpdateMount = mount.Mount;
            }
            return mBaseUpdateMount;
        }

        /// <summary>
        /// Linear search over the tree content's mount points for a matching id. refMount stays
        /// null when nothing matches, and the assertion checks this before it is dereferenced.
        /// </summary>
        internal MountPoint GetUpdateMountFromId(MountPointId mountId)
        {
            MountPointWithPath refMount = null;

            foreach (MountPointWithPath mountPointWithPath in mTreeContent.GetMountPoints())
            {
                if (!mountPointWithPath.Id.Equals(mountId))
                    continue;

                refMount = mountPointWithPath;
                break;
            }

            CmAssert.AssertIsNotNull(
                refMount, "The mount point for the transformed node wasn't found");

            return refMount.Mount;
        }

        /// <summary>
        /// Maps an original path to the path it was moved to. Dictionary.Add throws on a duplicate
        /// original path.
        /// </summary>
        Dictionary<string, string> mUnloaded = new Dictionary<string, string>();

        /// <summary>
        /// Both lists hold lowercased paths, so membership checks ignore case. An empty list means
        /// no restriction.
        /// </summary>
        List<string> mAllowedDirectories = new List<string>();
        List<string> mAllowedFiles = new List<string>();

        TreeContent mTreeContent;
        Queue<UpdateNode> mPendingDirectories;
        MountPoint mBaseUpdateMount;

        internal void AddPendingDirectory(UpdateNode dir)
        {
            mPendingDirectories.Enqueue(dir);
        }

        /// <summary>
        /// Queue.Dequeue throws when the queue is empty, so callers check PendingDirectoriesCount
        /// first.
        /// </summary>
        internal UpdateNode GetPendingDirectory()
        {
            return mPendingDirectories.Dequeue();
        }

        internal int PendingDirectoriesCount
        {
            get { return mPendingDirectories.Count; }
        }

        /// <summary>
        /// With no allowed directories every directory passes. Otherwise the argument is lowercased
        /// to match the stored entries; for example, "C:\Ws\Src" matches a stored "c:\ws\src".
        /// </summary>
        internal bool CanUpdateDirectory(string directory)
        {
            if (mAllowedDirectories.Count == 0)
                return true;

            return mAllowedDirectories.Contains(directory.ToLower());
        }

        internal bool CanUpdateFile(string file)
        {
            if (mAllowedFiles.Count == 0)
                return true;

            return mAllowedFiles.Contains(file.ToLower());
        }

        /// <summary>
        /// Replaces the list rather than appending to it. Passing null leaves the list empty, which
        /// lifts the restriction.
        /// </summary>
        internal void AddAllowedDirectories(IList directories)
        {
            mAllowedDirectories.Clear();
            if (directories == null) return;

            foreach (string dir in directories)
            {
                mAllowedDirectories.Add(dir.ToLower());
            }
        }

        internal void AddAllowedFiles(IList files)
        {
            mAllowedFiles.Clear();
            if (files == null) return;

            foreach (string file in files)
            {
                mAllowedFiles.Add(file.ToLower());
            }
        }

        internal void AddUnloaded(string originalPath, string newPath)
        {
            mUnloaded.Add(originalPath, newPath);
        }

        /// <summary>
        /// An exact key match wins. Otherwise the first key in enumeration order that is an
        /// ancestor of the path is used. For example, with "/a" mapped to "/x", "/a/b/c" becomes
        /// "/x" + "/b/c" = "/x/b/c". Null means the path is not under any unloaded path.
        /// </summary>
        internal string GetUnloaded(string originalPath)
        {
            if (mUnloaded.ContainsKey(originalPath))
                return mUnloaded[originalPath];
            
            foreach (string path in mUnloaded.Keys)
            {
                if (PathHelper.IsParentOf(path, originalPath))
                {
                    string parentUnloaded = mUnloaded[path];
                    // Only the leading ancestor path is swapped.
                    return parentUnloaded + originalPath.Substring(path.Length);
                }
            }

            return null;
        }
    }
}
