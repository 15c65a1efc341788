/*
 * Deletes files and directories that have no workspace tree node under the given workspace paths.
 * RemovePrivateFiles resolves every path's workspace first, then passes each path to Delete, which
 * compares the workspace tree with the disk tree. Delete skips controlled items, walks controlled
 * directories when recursive, and hands private directories to DeletePrivateDirectory, which
 * removes them bottom-up. Ignored and cloaked filters protect matching items unless DeleteIgnored
 * is set. RmPrivateResults counts every outcome and prints a summary at the end, and DryRun
 * performs the same walk without touching disk.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class RmPrivateCmdImpl : CmdImpl
    {
        /// <summary>
        /// DeleteIgnored disables both the ignored and the cloaked filter, not only the ignored
        /// one.
        /// </summary>
        public class Options
        {
            public bool Recursive;
            public bool Verbose;
            public bool DryRun;
            public bool DeleteIgnored;
        }

        public RmPrivateCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Returns 0 when every top-level path was fully handled and 1 otherwise. An empty array
        /// returns 0 with no output.
        /// </summary>
        public int RemovePrivateFiles(string[] paths, Options options)
        {
            if (paths.Length == 0)
            {
                return 0;
            }

            paths = BaseServices.FixPaths(paths);

            if (options.Recursive)
                paths = PathHelper.FilterPathsForRecursiveOperation(paths);

            IWorkspaceHandler workspaceHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo[] wkInfo = new WorkspaceInfo[paths.Length];

            // All workspaces are resolved before any deletion, so a path outside a workspace
            // throws before anything on disk changes.
            for (int i = 0; i < paths.Length; i++)
            {
                wkInfo[i] = workspaceHandler.GetWorkspaceFromPath(paths[i]);
                if (wkInfo[i] == null)
                    throw new CmException("ISNOT_WK", paths[i]);
            }

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            FsReader fsReader = new FsReader();
            RmPrivateResults results = new RmPrivateResults(options.Verbose);

            bool result = true;

            for (int i = 0; i < paths.Length; i++)
            {
                WorkspaceInfo wkPathInfo = wkInfo[i];

                // Filters are built per path from that path's workspace. Null filters make
                // IsIgnored always return false.
                IIgnoredFilter ignoredFilter = options.DeleteIgnored ?
                    null : WkIgnoredFilesFilter.CreateForWorkspace(
                        Config.GlobalConfig.Instance,
                        wkPathInfo.ClientPath,
                        true);

                ICloakedFilter cloakedFilter = options.DeleteIgnored ?
                    null : WkCloakedFilesFilter.CreateForWorkspace(
                        Config.GlobalConfig.Instance,
                        wkPathInfo.ClientPath,
                        true);

                // A null tree node here means the top-level path itself is private.
                WorkspaceTreeNode wkTreeNode = wkTreeHandler.GetWorkspaceTree(
                    wkPathInfo, paths[i], options.Recursive);

                // &= keeps going after a failure, so every path is processed and reported.
                result &= Delete(
                    wkTreeNode,
                    fsReader.GetFsNodeFromPath(paths[i]),
                    paths[i],
                    wkPathInfo.ClientPath,
                    options,
                    fsReader,
                    ignoredFilter,
                    cloakedFilter,
                    results);
            }

            results.PrintResults(NotifyMessage);

            if (options.DryRun)
                NotifyMessage(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeletePrivateDryrun));

            return result ? 0 : 1;
        }

        private delegate void Notify(string message);

        /// <summary>
        /// Accumulates counters and, in verbose mode, one message per item. The messages are
        /// printed only by PrintResults, after the summary lines.
        /// </summary>
        private class RmPrivateResults
        {
            private readonly List<string> mOutputStrings = new List<string>();
            private int mSuccessfulFileDeletes;
            private int mSuccessfulDirectoryDeletes;
            private int mFailedFileDeletes;
            private int mFailedDirectoryDeletes;
            private readonly bool mVerbose;

            internal RmPrivateResults(bool verbose)
            {
                mVerbose = verbose;
            }

            internal void FileDelete(string wkPath, string path)
            {
                mSuccessfulFileDeletes++;

                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletedPrivateFile),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void DirectoryDelete(string wkPath, string path)
            {
                mSuccessfulDirectoryDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletedPrivateDirectory),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void SkipControlledFile(string wkPath, string path)
            {
                mFailedFileDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateSkipControlledFile),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void SkipControlledDirectory(string wkPath, string path)
            {
                mFailedDirectoryDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateSkipControlledDir),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void SkipIgnoredFile(string wkPath, string path)
            {
                mFailedFileDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateSkipIgnoredFile),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void SkipIgnoredDirectory(string wkPath, string path)
            {
                mFailedDirectoryDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateSkipIgnoredDir),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            /// <summary>
            /// A missing item is counted as a failed file even when it was a directory.
            /// </summary>
            internal void SkipMissingFileOrDirectory(string wkPath, string path)
            {
                mFailedFileDeletes++;
                if (mVerbose)
                    mOutputStrings.Add(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateSkipMissingFileOrDirectory),
                        BaseServices.GetItemServerPath(wkPath, path)));
            }

            internal void PrintResults(Notify notify)
            {
                notify(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeletePrivateDeletesSummary),
                    mSuccessfulFileDeletes, mSuccessfulDirectoryDeletes));
                // The failure line appears only when at least one item was skipped.
                if (mFailedFileDeletes > 0 || mFailedDirectoryDeletes > 0)
                {
                    notify(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.DeletePrivateFailuresSummary),
                        mFailedFileDeletes, mFailedDirectoryDeletes));
                }

                foreach (string str in mOutputStrings)
                {
                    notify(str);
                }
            }
        }

        /// <summary>
        /// Returns false for any skipped item. The checks run in order: controlled file, controlled
        /// directory without recursion, missing item, private file, private directory, and last a
        /// controlled directory walked recursively.
        /// </summary>
        private static bool Delete(
            WorkspaceTreeNode wkTreeNode,
            FsNode node,
            string path,
            string wkPath,
            Options options,
            FsReader fsReader,
            IIgnoredFilter ignoredFilter,
            ICloakedFilter cloakedFilter,
            RmPrivateResults results)
        {
            if (!node.IsDir && wkTreeNode != null)
            {
                results.SkipControlledFile(wkPath, path);
                return false;
            }

            if (node.IsDir && wkTreeNode != null && !options.Recursive)
            {
                results.SkipControlledDirectory(wkPath, path);
                return false;
            }

            if (node.IsMissing)
            {
                results.SkipMissingFileOrDirectory(wkPath, path);
                return false;
            }

            if (!node.IsDir)
            {
                if (IsIgnored(path, ignoredFilter, cloakedFilter))
                {
                    results.SkipIgnoredFile(wkPath, path);
                    return false;
                }

                // The first check already turned away controlled files, so the node must be null
                // here.
                CmAssert.AssertIsNull(wkTreeNode, "Error: deleting controlled file");

                // In dry run the deletion is still counted and reported as if it had been done.
                if (!options.DryRun)
                    BaseServices.DeleteFile(path);
                results.FileDelete(wkPath, path);
                return true;
            }

            if (wkTreeNode == null)
            {
                if (IsIgnored(path, ignoredFilter, cloakedFilter))
                {
                    results.SkipIgnoredDirectory(wkPath, path);
                    return false;
                }

                return DeletePrivateDirectory(
                    path, 
                    wkPath,
                    options,
                    fsReader,
                    ignoredFilter,
                    cloakedFilter,
                    results);
            }

            // Each disk entry is matched to a child tree node by name, and unmatched entries are
            // handled as private. The children's results are not collected, and the controlled
            // directory itself is never deleted.
            IList<FsNode> childrenNodes = fsReader.GetNodes(path);
            for (int i = 0; i < childrenNodes.Count; i++)
            {
                FsNode childrenNode = childrenNodes[i];
                Delete(
                    FindWorkspaceTreeNode(wkTreeNode.Children, childrenNode.Name),
                    childrenNode,
                    Path.Combine(path, childrenNode.Name),
                    wkPath,
                    options,
                    fsReader,
                    ignoredFilter,
                    cloakedFilter,
                    results);
            }

            return true;
        }
       
        /// <summary>
        /// A private directory is removed only if every entry beneath it was deleted. For example,
        /// a folder holding x.txt and an ignored y.log loses x.txt but stays on disk and returns
        /// false, and so does each private ancestor above it.
        /// </summary>
        private static bool DeletePrivateDirectory(
            string path,
            string wkPath,
            RmPrivateCmdImpl.Options options,
            FsReader fsReader,
            IIgnoredFilter ignoredFilter,
            ICloakedFilter cloakedFilter,
            RmPrivateResults results)
        {
            bool result = true;
            IList<FsNode> subnodes = fsReader.GetNodes(path);
            for (int i = 0; i < subnodes.Count; i++)
            {
                FsNode node = subnodes[i];
                string nodePath = Path.Combine(path, node.Name);

                // Ignored or cloaked entries are never descended into, so their contents are
                // neither deleted nor counted.
                if (IsIgnored(nodePath, ignoredFilter, cloakedFilter))
                {
                    if (node.IsDir)
                        results.SkipIgnoredDirectory(wkPath, nodePath);
                    else
                        results.SkipIgnoredFile(wkPath, nodePath);

                    result = false;
                    continue;
                }

                if (!node.IsDir)
                {
                    if (!options.DryRun)
                        BaseServices.DeleteFile(nodePath);
                    results.FileDelete(wkPath, nodePath);
                    continue;
                }

                result &= DeletePrivateDirectory(
                    nodePath,
                    wkPath,
                    options,
                    fsReader,
                    ignoredFilter,
                    cloakedFilter,
                    results);
            }

            if (!result)
                return false;

            // In dry run the directory is counted as deleted even though its contents remain.
            if (!options.DryRun)
                BaseServices.DeleteDirectory(path);
            results.DirectoryDelete(wkPath, path);
            return true;
        }

        private static bool IsIgnored(
            string path, 
            IIgnoredFilter ignoredFilter,
            ICloakedFilter cloakedFilter)
        {
            return (ignoredFilter != null && ignoredFilter.IsIgnored(path)) || 
                (cloakedFilter != null && cloakedFilter.IsCloaked(path));
        }

        /// <summary>
        /// A linear search using ordinal, case-sensitive name comparison. A null children list
        /// yields null, so every disk entry under it is handled as private.
        /// </summary>
        private static WorkspaceTreeNode FindWorkspaceTreeNode(
            IEnumerable<WorkspaceTreeNode> wkTreeNodes,
            string name)
        {
            if (wkTreeNodes == null)
                return null;

            foreach (WorkspaceTreeNode child in wkTreeNodes)
            {
                if (child.Name == name) return child;
            }

            return null;
        }
    }
}
