/*
 * Turns each listed item into an LsDisplayObject and hands it to the command notifier, after first
 * filtering by the name pattern. Controlled items get branch info from the retriever, plus guids
 * and a transformer rule from the caller. Private items get size, local date and a localized type
 * taken from filesystem data. Items with no revision are reported as not loaded. A symlink is
 * shown either as the link itself or, when symlink nodes are hidden, as what its resolved path
 * points to; every object's workspace path is made relative to the workspace client path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Ls
{
    /// <summary>
    /// Keeps no per-item state: each print call builds a fresh display object, so the same instance
    /// can be handed to both tree printers.
    /// </summary>
    internal class NodePrinter
    {
        internal NodePrinter(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Regex pattern,
            LsPrinterOptions printerOptions,
            BranchInfoRetriever brRetriever,
            ICmdNotifier notifier) {
            mWkInfo = wkInfo;
            // Built once per printer and used only to tell binary from text for private regular
            // files.
            mFileTypeChecker = new FileTypeChecker(GlobalConfig.Instance, wkInfo, true);
            mPattern = pattern;
            // Read once; PrintSymlink uses it to decide whether a link is printed as itself or
            // replaced by its target.
            mbShowSymlinkNode = LsPrinterParams.ShowSymLinks(printerOptions);
            mCmdNotifier = notifier;
            mBranchInfoRetriever = brRetriever;
        }

        internal void PrintControlled(
            string path,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            int chmod,
            Guid guid,
            Guid itemGuid,
            TransformerRule transformerRule)
        {
            // An empty name, as the walk root can have, becomes "."; the pattern is then matched
            // against "." rather than an empty string.
            name = GetName(name);

            // Items whose name fails the pattern produce no output at all, not even a not-loaded
            // line.
            if (!mPattern.IsMatch(name))
                return;

            // A null revision, which SelectorTreePrinter passes for unresolved xlinks, is shown as
            // NotLoaded. The branch lookup in DoPrintControlled is never reached in that case.
            if (revInfo == null)
            {
                PrintNotLoaded(path, name, revInfo, repSpec);
                return;
            }

            DoPrintControlled(path, name, revInfo, repSpec, chmod, guid, itemGuid, transformerRule);
        }

        /// <summary>
        /// Returns the path whose children the caller should list next. When symlink nodes are
        /// shown, that is the link's own path. Otherwise it is finalPath, and when finalPath is
        /// null nothing is printed.
        /// </summary>
        internal string PrintSymlink(
            string path,
            string name,
            FsNode fsNode,
            WorkspaceTreeNode targetNode,
            string finalPath,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            if (mbShowSymlinkNode)
            {
                PrintSymlinkItem(
                    path, name, fsNode, target, revInfo, repSpec);
                return path;
            }

            if (finalPath != null)
            {
                PrintSymlinkTarget(
                    path, name, targetNode, finalPath,
                    target, revInfo, repSpec);
            }

            return finalPath;
        }

        /// <summary>
        /// A null list or null contents prints nothing. Each entry's path is parentPath joined with
        /// its name, and PrintPrivate applies the pattern.
        /// </summary>
        internal void PrintPrivateFsNodes(string parentPath, FsNodeList fsNodes)
        {
            if (fsNodes == null || fsNodes.Get() == null)
                return;

            foreach (FsNode fsNode in fsNodes.Get())
            {
                string path = Path.Combine(parentPath, fsNode.Name);

                PrintPrivate(path, fsNode.Name, fsNode);
            }
        }

        void PrintSymlinkTarget(
            string path,
            string name,
            WorkspaceTreeNode targetNode,
            string finalPath,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            // Filesystem data is read from the resolved final path, so size, date and protection
            // describe the target rather than the link.
            FsNode fsNode = mFsReader.GetFsNodeFromPath(finalPath);

            // With no workspace tree node for the target, it is printed as a private item.
            if (targetNode == null)
            {
                PrintSymlinkPrivate(path, name, target, fsNode);
                return;
            }

            // The target's own revision and repository replace the link's, so the line shows the
            // controlled target.
            revInfo = targetNode.RevInfo;
            repSpec = targetNode.RepSpec;

            PrintSymlinkControlled(path, name, revInfo, repSpec,
                target, fsNode.Protection);
        }

        void PrintSymlinkItem(
            string path,
            string name,
            FsNode fsNode,
            string target,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            // A link that has no revision of its own is printed as private, with its target text
            // attached.
            if (revInfo == null)
            {
                PrintSymlinkPrivate(path, name, target, fsNode);
                return;
            }

            PrintSymlinkControlled(path, name, revInfo, repSpec,
                target, fsNode.Protection);
        }

        internal void PrintPrivate(string path, string name, FsNode fsNode)
        {
            if (!mPattern.IsMatch(name))
                return;

            // Checks run in order: directory, then symlink, then binary content. Only regular
            // files ever reach the binary check.
            string type = GetPrivateType(fsNode, path);

            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, path, name,
                GetWorkspaceRelativePath(path), fsNode.Protection);

            obj.Size = fsNode.Size;
            // The filesystem time is held in UTC and shown in local time.
            obj.Date = fsNode.LastModifiedUtc.ToLocalTime();
            obj.Type = type;
            obj.Status = LsDisplayItemStatus.Private;

            DisplayObject(obj);
        }

        string GetPrivateType(FsNode fsNode, string path)
        {
            if (fsNode.IsDir)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgDirectory);

            if (fsNode.IsSymlink)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgLinkFile);

            // The checker receives the full path, not the name.
            if (mFileTypeChecker.IsBinary(path))
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgBinaryFile);

            return BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MsgTextFile);
        }

        void PrintSymlinkControlled(
            string path,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            string target,
            int chmod)
        {
            // The pattern is checked here because the symlink paths reach this method without any
            // earlier filtering.
            if (!mPattern.IsMatch(name))
                return;

            // Branch info is resolved per item from the repository spec and revision.
            BranchInfo brInfo = mBranchInfoRetriever.GetBranchInfo(repSpec, revInfo);

            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, path, name,
                GetWorkspaceRelativePath(path), chmod);

            obj.BrInfo = brInfo;
            obj.RepSpec = repSpec;
            obj.RevInfo = revInfo;
            obj.SymlinkTarget = target;
            obj.Status = LsDisplayItemStatus.Controlled;

            DisplayObject(obj);
        }

        void PrintSymlinkPrivate(
            string path,
            string name,
            string symlinkTarget,
            FsNode fsNode)
        {
            if (!mPattern.IsMatch(name))
                return;

            string type;

            // When symlink nodes are shown, fsNode is the link itself, so it is typed as a link
            // file. Otherwise fsNode describes the resolved target, and the target's own kind
            // (directory, link, binary or text) is reported.
            if (mbShowSymlinkNode)
                type = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgLinkFile);
            else
                type = GetPrivateType(fsNode, path);

            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, path, name,
                GetWorkspaceRelativePath(path), fsNode.Protection);

            obj.Size = fsNode.Size;
            obj.Date = fsNode.LastModifiedUtc.ToLocalTime();
            obj.Type = type;
            obj.SymlinkTarget = symlinkTarget;
            obj.Status = LsDisplayItemStatus.Private;

            DisplayObject(obj);
        }

        /// <summary>
        /// Sets only path, name, workspace path and a chmod of -1. No size, date, type or branch is
        /// filled in.
        /// </summary>
        void PrintNotLoaded(
            string currPath,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec)
        {
            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, currPath, name,
                GetWorkspaceRelativePath(currPath), -1);

            obj.Status = LsDisplayItemStatus.NotLoaded;

            DisplayObject(obj);
        }

        string GetName(string name)
        {
            if (name == string.Empty)
                return ".";

            return name;
        }

        void DisplayObject(LsDisplayObject obj)
        {
            mCmdNotifier.DisplayObject(obj);
        }

        /// <summary>
        /// Example with ClientPath "c:\wk": "c:\wk" gives "", and "c:\wk\src\a.cs" gives
        /// "src\a.cs". A path outside the workspace, or any path when there is no workspace info,
        /// is returned unchanged.
        /// </summary>
        string GetWorkspaceRelativePath(string path)
        {
            if (mWkInfo == null)
                return path;

            if (PathHelper.IsSamePath(path, mWkInfo.ClientPath))
                return string.Empty;

            // A cheap case-insensitive prefix test runs first; the exact containment check comes
            // afterwards.
            if (!path.ToLower().StartsWith(mWkInfo.ClientPath.ToLower()))
                return path;

            char separator = WorkspacePath.GetDirectorySeparator(path);

            string wkPath = mWkInfo.ClientPath;
            // Appending the separator makes the stripped prefix include it, so the result has no
            // leading separator.
            if (wkPath[wkPath.Length - 1] != separator)
            {
                wkPath += separator;
            }

            if (!PathHelper.IsContainedOn(path, wkPath))
            {
                return path;
            }

            return path.Substring(wkPath.Length);
        }

        void InitFromBase(
            LsDisplayObject obj,
            string currentPath,
            string name,
            string wkpath,
            int chmod)
        {
            obj.CurrentPath = currentPath;
            obj.Name = name;
            obj.WorkspacePath = wkpath;
            obj.Chmod = chmod;
        }

        /// <summary>
        /// The guids and transformer rule are stored as the caller computed them; callers pass
        /// Guid.Empty when there is no revision.
        /// </summary>
        void DoPrintControlled(
            string currPath,
            string name,
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            int chmod,
            Guid guid,
            Guid itemGuid,
            TransformerRule transformerRule)
        {
            BranchInfo brInfo = mBranchInfoRetriever.GetBranchInfo(repSpec, revInfo);

            LsDisplayObject obj = new LsDisplayObject();
            InitFromBase(obj, currPath, name,
                GetWorkspaceRelativePath(currPath), chmod);

            obj.BrInfo = brInfo;
            obj.RepSpec = repSpec;
            obj.RevInfo = revInfo;
            obj.Guid = guid;
            obj.ItemGuid = itemGuid;
            obj.Status = LsDisplayItemStatus.Controlled;
            obj.TransformerRule = transformerRule;

            DisplayObject(obj);
        }

        bool mbShowSymlinkNode;
        WorkspaceInfo mWkInfo;
        ICmdNotifier mCmdNotifier;
        Regex mPattern;

        /// <summary>
        /// Only used to read the filesystem node at a symlink's resolved final path.
        /// </summary>
        FsReader mFsReader = new FsReader();
        BranchInfoRetriever mBranchInfoRetriever;
        FileTypeChecker mFileTypeChecker;
    }
}
