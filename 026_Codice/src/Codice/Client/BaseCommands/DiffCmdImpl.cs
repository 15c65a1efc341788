/*
 * Builds a DiffInfo that describes the two sides of a comparison and launches a file or directory
 * diff for it. Each side is a DiffMember resolved from a spec string, either through SpecGenerator
 * and SpecResolver or, for local paths, through the workspace tree. It can also come from a
 * DiffViewEntry via DiffViewConverter. The Added and Deleted variants substitute an empty
 * temporary file for the missing side. FillDiffInfo must run after both members exist: it reads
 * their type and repository, fetches file contents or directory children, turns symlinks into text
 * of their targets, and picks the first configured diff tool.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands
{
    public class DiffCmdImpl : CmdImpl
    {
        public DiffCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Resolves both sides into a DiffInfo with GetDiffInfo, then passes it to
        /// LaunchDifferences.
        /// </summary>
        public void DiffBySpec(
            string leftSpec,
            string rightSpec,
            string leftSymbolic,
            string rightSymbolic,
            string leftDefaultPath,
            string rightDefaultPath,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo,
            IToolLauncher xDiffLauncher,
            bool bShowDialog)
        {
            DiffInfo info = GetDiffInfo(leftSpec, rightSpec,
                leftSymbolic, rightSymbolic,
                leftDefaultPath, rightDefaultPath,
                comparisonMethod, textEncoding,
                fileExt,
                currentRepInfo, currentWkInfo);

            LaunchDifferences(info, xDiffLauncher, bShowDialog);
        }

        /// <summary>
        /// The right member is resolved first because an empty leftSpec makes the left side derive
        /// from it.
        /// </summary>
        public DiffInfo GetDiffInfo(
            string leftSpec,
            string rightSpec,
            string leftSymbolic,
            string rightSymbolic,
            string leftDefaultPath,
            string rightDefaultPath,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo)
        {
            DiffInfo info = new DiffInfo();

            CalculateLeftAndRightMembers(
                leftSpec,
                rightSpec,
                leftSymbolic,
                rightSymbolic,
                leftDefaultPath,
                rightDefaultPath,
                fileExt,
                currentRepInfo,
                currentWkInfo,
                out info.Left,
                out info.Right);

            FillDiffInfo(info, comparisonMethod, textEncoding,
                leftSpec, rightSpec);

            return info;
        }

        /// <summary>
        /// The left side is a placeholder that copies the right's repository and type, so type
        /// checks and tool selection treat both sides alike. The null spec passed to FillDiffInfo
        /// is only used in an error message.
        /// </summary>
        public DiffInfo GetAddedDiffInfo(
            string rightSpec,
            string rightSymbolic,
            string defaultPath,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo)
        {
            DiffInfo info = new DiffInfo();
            info.Right = GetDiffMember(
                rightSpec,
                rightSymbolic,
                defaultPath,
                fileExt,
                currentRepInfo,
                currentWkInfo);

            info.Left = BuildEmptyRevision(fileExt, info.Right);
            FillDiffInfo(info, comparisonMethod, textEncoding, null, rightSpec);

            return info;
        }

        /// <summary>
        /// Mirrors GetAddedDiffInfo, with the right side as the empty placeholder for a revision
        /// that no longer exists.
        /// </summary>
        public DiffInfo GetDeletedDiffInfo(
            string leftSpec,
            string leftSymbolic,
            string defaultPath,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo)
        {
            DiffInfo info = new DiffInfo();
            info.Left = GetDiffMember(
                leftSpec,
                leftSymbolic,
                defaultPath,
                fileExt,
                currentRepInfo,
                currentWkInfo);

            info.Right = BuildEmptyRevision(fileExt, info.Left);
            FillDiffInfo(info, comparisonMethod, textEncoding, leftSpec, null);

            return info;
        }

        public DiffInfo GetDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod,
            string textEncoding,
            string fileExt)
        {
            // DiffViewConverter builds both members directly, so the type and private-directory
            // checks of CalculateLeftAndRightMembers do not run on this path.
            DiffViewConverter converter = new DiffViewConverter(new BranchResolver());
            DiffInfo info = converter.Convert(entry, fileExt);
            FillDiffInfo(info, comparisonMethod, textEncoding, entry.Left.RevSpec, entry.Right.RevSpec);
            return info;
        }

        public DiffInfo GetAddedDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod,
            string textEncoding,
            string fileExt)
        {
            DiffViewConverter converter = new DiffViewConverter(new BranchResolver());
            DiffInfo info = converter.Convert(entry, fileExt);
            info.Left = BuildEmptyRevision(fileExt, info.Right);
            FillDiffInfo(info, comparisonMethod, textEncoding, null, entry.Right.RevSpec);

            return info;
        }

        public DiffInfo GetDeletedDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod,
            string textEncoding,
            string fileExt)
        {
            DiffViewConverter converter = new DiffViewConverter(new BranchResolver());
            DiffInfo info = converter.Convert(entry, fileExt);
            info.Right = BuildEmptyRevision(fileExt, info.Left);
            FillDiffInfo(info, comparisonMethod, textEncoding, entry.Left.RevSpec, null);

            return info;
        }

        /// <summary>
        /// A null info is ignored. Directory infos go to the directory diff, and everything else
        /// goes to the file diff.
        /// </summary>
        public void LaunchDifferences(
            DiffInfo info, IToolLauncher xDiffLauncher, bool bShowDialog)
        {
            if (info == null)
                return;

            if (info.Type == EnumRevisionType.enDirectory)
            {
                DiffLauncher.LaunchDirectoryDiff(info, xDiffLauncher, bShowDialog);
                return;
            }

            DiffLauncher.LaunchFileDiff(info, xDiffLauncher, bShowDialog);
        }

        /// <summary>
        /// The placeholder gets a zero-length temporary file with the same extension, is marked
        /// local, and gets a localized "revision does not exist" label. An extension-based tool or
        /// type rule therefore still applies to it.
        /// </summary>
        static DiffMember BuildEmptyRevision(string fileExt, DiffMember diffMember)
        {
            DiffMember result = new DiffMember();
            result.repInfo = diffMember.repInfo;
            result.path = CreateEmptyFile(fileExt);
            result.type = diffMember.type;
            result.bLocal = true;

            result.SetRevisionAsEmpty(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RevisionNotExists));

            return result;
        }

        /// <summary>
        /// When leftSpec is null or empty, the left side is inferred from the right. A private
        /// right side throws, since it has no earlier revision. A locally changed file is compared
        /// against its own loaded revision, and anything else against its previous revision. Both
        /// sides must then share a type, and directory diffs reject private members on either side.
        /// </summary>
        static void CalculateLeftAndRightMembers(
            string leftSpec,
            string rightSpec,
            string leftSymbolic,
            string rightSymbolic,
            string leftDefaultPath,
            string rightDefaultPath,
            string fileExt,
            RepositoryInfo currentRepInfo,
            WorkspaceInfo currentWkInfo,
            out DiffMember left,
            out DiffMember right)
        {
            right = GetDiffMember(rightSpec, rightSymbolic, rightDefaultPath,
                fileExt, currentRepInfo, currentWkInfo);

            if (leftSpec == null || leftSpec == string.Empty)
            {
                if (right.IsPrivate())
                {
                    throw new CmException(
                        "NO_PREVIOUS_REVISION_AVAILABLE");
                }

                if (IsChanged(right))
                {
                    left = GetCurrent(right);
                }
                else
                {
                    left = GetLeftDiffMember(right);
                }
            }
            else
            {
                left = GetDiffMember(leftSpec, leftSymbolic, leftDefaultPath,
                    fileExt, currentRepInfo, currentWkInfo);
            }

            if (right.type != left.type)
            {
                throw new CmClientException("ERROR_DIFF_TYPE");
            }

            if (left.type == EnumRevisionType.enDirectory
                && (left.IsPrivate() || right.IsPrivate()))
            {
                throw new CmClientException("PRIV_DIR_DIFF");
            }
        }

        /// <summary>
        /// Returns true only for a local file that exists on disk, has a revision, is not checked
        /// out, is not a directory, has a workspace tree node, and is reported changed by
        /// ChangedFileChecker. Each failed condition returns false.
        /// </summary>
        static bool IsChanged(DiffMember member)
        {
            if (member == null)
                return false;

            if (!member.bLocal)
                return false;

            if (!File.Exists(member.path))
                return false;

            if (member.revInfo == null)
                return false;

            if (member.revInfo.CheckedOut)
                return false;

            if (member.revInfo.Type == EnumRevisionType.enDirectory)
                return false;

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            WorkspaceTreeNode wkNode = wkTreeHandler.WkGetWorkspaceTreeNode(member.path);

            if (wkNode == null)
                return false;

            return ChangedFileChecker.IsChanged(
                wkNode.LocalInfo, member.path, false);
        }

        /// <summary>
        /// Turns one spec string into a DiffMember. A path-only spec becomes a local member, taking
        /// its revision from the workspace tree when the path has a node there. Other specs are
        /// resolved on the server, and the path comes from the spec, then the default path, then
        /// the item's last known name. A spec that cannot be parsed goes to ExceptIncorrectSpec,
        /// and a spec that resolves to no object throws REVISION_CANT_BE_FOUND.
        /// </summary>
        static DiffMember GetDiffMember(
            string param,
            string symbolic,
            string defaultPath,
            string fileExt,
            RepositoryInfo defaultRepInfo,
            WorkspaceInfo defaultWkInfo)
        {
            DiffMember info = new DiffMember();

            SpecGenerator generator = new SpecGenerator(defaultRepInfo);
            BaseRevSpec revSpec = generator.GenRevSpec(false, param);
            if (revSpec == null)
                generator.ExceptIncorrectSpec(param);

            SpecResolver resolver = new SpecResolver();
            if (revSpec is PathOnlyUserRevSpec)
            {
                info.bLocal = true;
                info.path = ((PathOnlyUserRevSpec)revSpec).path;
                // For a local path the extension always comes from the path, and the fileExt
                // argument is ignored.
                info.fileExt = Path.GetExtension(info.path);

                try
                {
                    WorkspaceTreeNode wkNode =
                        CmConnection.Get().GetWorkspaceTreeHandler().
                            WkGetWorkspaceTreeNode(info.path);

                    if (wkNode != null)
                    {
                        info.repInfo = resolver.GetRepInfo(wkNode.RepSpec);
                        info.revInfo = wkNode.RevInfo;
                    }
                }
                catch (CmException ex)
                {
                    // A path outside any workspace raises ISNOT_WK. That case is let through and
                    // leaves repInfo and revInfo unset. Any other CmException is rethrown.
                    if (ex.KeyMessage != "ISNOT_WK")
                        throw ex;
                }

                info.symbolicName = GetSymbolicName(true, info.IsPrivate(), param, symbolic);
                info.type = GetLocalPathRevType(
                    info.path, info.fileExt, info.revInfo, defaultWkInfo);

                return info;
            }

            ObjectInfo objInfo = resolver.GetObjectInfoFromSpec(revSpec);
            if (objInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", param);

            info.repInfo = resolver.GetRepInfo(revSpec.repSpec);
            info.revInfo = objInfo as RevisionInfo;
            info.symbolicName = GetSymbolicName(false, info.IsPrivate(), param, symbolic);

            if (revSpec is PathUserRevSpec)
            {
                info.path = ((PathUserRevSpec)revSpec).path;
                // A non-empty fileExt argument overrides the extension of the path, which affects
                // both type detection and the temporary file name used later.
                info.fileExt = string.IsNullOrEmpty(fileExt) ?
                    Path.GetExtension(info.path) : fileExt;

                info.type = GetLocalPathRevType(
                    info.path, info.fileExt, info.revInfo, defaultWkInfo);

                return info;
            }

            if (revSpec is RevSpec)
                info.path = ((RevSpec)revSpec).cmPath;

            // A revision spec without a path falls back to defaultPath, or else asks the server
            // for the item's last name.
            if (string.IsNullOrEmpty(info.path))
            {
                info.path = string.IsNullOrEmpty(defaultPath) ?
                    GetLastItemName(info.repInfo, info.revInfo) : defaultPath;
            }

            info.fileExt = string.IsNullOrEmpty(fileExt) ?
                Path.GetExtension(info.path) : fileExt;

            info.type = GetPathRevType(
                info.path, info.fileExt, info.revInfo, defaultWkInfo);

            return info;
        }

        /// <summary>
        /// Requests names for a single item id and returns the first entry, which is the name for
        /// that item.
        /// </summary>
        static string GetLastItemName(RepositoryInfo repInfo, RevisionInfo revInfo)
        {
            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(repInfo.Server);

            return itemHandler.GetLastItemNames(
                revInfo.RepId, new LongArray(new long[] { revInfo.ItemId }))[0];
        }

        /// <summary>
        /// Directories and symlinks keep their stored type. For files, a repository path is first
        /// mapped into the workspace so that FileTypeChecker can match path-based rules. An Unknown
        /// match keeps the stored type, and otherwise Text gives enTextFile and anything else
        /// enBinaryFile.
        /// </summary>
        static EnumRevisionType GetPathRevType(
            string path, string fileExt, RevisionInfo revInfo,
            WorkspaceInfo defaultWkInfo)
        {
            if (IsDirectoryOrSymlink(revInfo.Type))
                return revInfo.Type;

            if (defaultWkInfo != null && IsCmPath(path, defaultWkInfo))
            {
                path = WorkspacePath.GetWorkspacePathFromCmPath(
                    defaultWkInfo.ClientPath, path, Path.DirectorySeparatorChar);
            }

            FileType fileType =
                new FileTypeChecker(GlobalConfig.Instance, defaultWkInfo, true).GetMatchedType(
                    path, Path.GetFileName(path), fileExt);

            if (fileType == FileType.Unknown)
                return revInfo.Type;

            return (fileType == FileType.Text) ?
                EnumRevisionType.enTextFile : EnumRevisionType.enBinaryFile;
        }

        /// <summary>
        /// path must be non-empty, since its first character is read. A path starting with '/' that
        /// is not contained in the workspace client path counts as a repository path.
        /// </summary>
        static bool IsCmPath(string path, WorkspaceInfo defaultWkInfo)
        {
            return path[0] == '/' &&
                !PathHelper.IsContainedOn(path, defaultWkInfo.ClientPath);
        }

        /// <summary>
        /// A member with no revision (private or outside a workspace) is classified from the disk:
        /// symlink first, then directory, then checker.IsBinary. Members with a revision follow the
        /// same rules as GetPathRevType. The checker uses the workspace that contains path when
        /// there is one, and defaultWkInfo otherwise.
        /// </summary>
        static EnumRevisionType GetLocalPathRevType(
            string path, string fileExt, RevisionInfo revInfo,
            WorkspaceInfo defaultWkInfo)
        {
            if (revInfo != null && IsDirectoryOrSymlink(revInfo.Type))
                return revInfo.Type;

            if (revInfo == null)
            {
                if (Platform.IsSymlink(path))
                    return EnumRevisionType.enSymLink;

                if (Directory.Exists(path))
                    return EnumRevisionType.enDirectory;
            }

            WorkspaceInfo localPathWkInfo =
                CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);

            FileTypeChecker checker = new FileTypeChecker(
                GlobalConfig.Instance, localPathWkInfo == null ? defaultWkInfo : localPathWkInfo, true);

            string fileName = Path.GetFileName(path);

            if (revInfo == null)
            {
                return checker.IsBinary(path, fileName, fileExt, true) ?
                    EnumRevisionType.enBinaryFile : EnumRevisionType.enTextFile;
            }

            FileType fileType = checker.GetMatchedType(path, fileName, fileExt);
            if (fileType == FileType.Unknown)
                return revInfo.Type;

            return
                (fileType == FileType.Text) ?
                EnumRevisionType.enTextFile : EnumRevisionType.enBinaryFile;
        }

        static bool IsDirectoryOrSymlink(EnumRevisionType type)
        {
            return type == EnumRevisionType.enDirectory ||
                type == EnumRevisionType.enSymLink;
        }

        /// <summary>
        /// An explicit name always wins. Otherwise a private member gets the spec plus a localized
        /// private label in parentheses, a workspace revision gets the workspace-revision label,
        /// and a server revision is shown as its spec unchanged.
        /// </summary>
        static string GetSymbolicName(
            bool bIsWkRevision,
            bool bIsPrivate,
            string revspec,
            string givenSymbolicName)
        {
            if (givenSymbolicName != null)
                return givenSymbolicName;

            if (bIsPrivate)
                return revspec + " (" +
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.KeyPrivate) + ")";

            if (bIsWkRevision)
                return revspec + " (" +
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.KeyWorkspaceRevision) + ")";

            return revspec;
        }

        /// <summary>
        /// Builds the left side from the revision preceding member's. The label follows
        /// "path#cs:changeset@rep:name@server", so path "/src/a.cs" in changeset 12 of repository
        /// "main" on server S reads "/src/a.cs#cs:12@rep:main@S". It throws
        /// NO_PREVIOUS_REVISION_AVAILABLE when no such revision exists.
        /// </summary>
        static DiffMember GetLeftDiffMember(DiffMember member)
        {
            RevisionInfo previousRevInfo = GetLeftRevisionInfo(member);

            if (previousRevInfo == null)
                throw new CmException("NO_PREVIOUS_REVISION_AVAILABLE");

            DiffMember result = new DiffMember();
            result.revInfo = previousRevInfo;
            result.repInfo = member.repInfo;
            result.path = member.path;
            result.fileExt = member.fileExt;
            result.symbolicName = string.Format(
                "{0}#cs:{1}@rep:{2}@{3}",
                result.path,
                result.revInfo.Changeset,
                result.repInfo.Name,
                result.repInfo.Server);

            result.type = member.type;

            return result;
        }

        /// <summary>
        /// Non-local members use their parent revision. Local ones use workspace status: a replaced
        /// item with a ReplacedRevInfo goes back to the replaced revision, and any other change
        /// uses the change's RevInfo. A path with no change falls back to the parent.
        /// </summary>
        static RevisionInfo GetLeftRevisionInfo(DiffMember member)
        {
            if (!member.bLocal)
                return GetParentRevisionInfo(member);

            ChangeInfo changeInfo = GetChangeInfo(member.path);

            if (changeInfo == null)
                return GetParentRevisionInfo(member);

            if (ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes, ChangeTypes.Replaced)
                && changeInfo.ReplacedRevInfo != null)
            {
                return changeInfo.ReplacedRevInfo;
            }

            return changeInfo.RevInfo;
        }

        static RevisionInfo GetParentRevisionInfo(DiffMember member)
        {
            // A ParentId of -1 means the revision has no parent. The resulting null makes
            // GetLeftDiffMember throw.
            if (member.revInfo.ParentId == -1L)
                return null;

            return CmConnection.Get().GetItemHandler(member.repInfo.Server).
                GetRevisionInfo(member.revInfo.RepId, member.revInfo.ParentId);
        }

        /// <summary>
        /// Throws ISNOT_WK when path is not inside a workspace. Status is requested for that single
        /// path without recursion, looking for changed, checked-out, copied and replaced items, and
        /// only the first change returned is used.
        /// </summary>
        static ChangeInfo GetChangeInfo(string path)
        {
            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(path);

            if (wkInfo == null)
                throw new CmException("ISNOT_WK", path);

            WorkspaceStatusCmdImpl command = new WorkspaceStatusCmdImpl(null);

            WorkspaceStatusResult result = command.GetChanges(
                wkInfo,
                path,
                WorkspaceStatusOptions.FindChanged
                | WorkspaceStatusOptions.FindCheckouts
                | WorkspaceStatusOptions.FindCopied
                | WorkspaceStatusOptions.FindReplaced,
                null,
                SearchChanges.RecursionDepth.None);

            IList<ChangeInfo> changes = result.Changes;
            if (changes != null && changes.Count > 0)
                return changes[0];

            return null;
        }

        /// <summary>
        /// Copies member onto the same revision with a new label, so a locally changed file is
        /// compared against the revision it was loaded from.
        /// </summary>
        static DiffMember GetCurrent(DiffMember member)
        {
            DiffMember result = new DiffMember();
            result.revInfo = member.revInfo;
            result.repInfo = member.repInfo;
            result.path = member.path;
            result.fileExt = member.fileExt;
            result.symbolicName = string.Format(
                "{0}#cs:#{1}@rep:{2}@{3}",
                result.path,
                result.revInfo.Changeset,
                result.repInfo.Name,
                result.repInfo.Server);

            result.type = member.type;

            return result;
        }

        /// <summary>
        /// Non-directory infos are filled as files. Directory diffs require both members to come
        /// from the same repository, and the two specs appear in the error when they do not. The
        /// info's type is taken from the left member.
        /// </summary>
        static void FillDiffInfo(DiffInfo info, string comparisonMethod,
            string encoding, string leftSpec, string rightSpec)
        {
            info.ComparisonMethod = comparisonMethod;

            if (info.Left.type != EnumRevisionType.enDirectory)
            {
                FillFileInfo(info, encoding);
                return;
            }

            if (!info.Left.repInfo.Equals(info.Right.repInfo))
                throw new CmClientException("MUST_BE_ON_SAME_REP", leftSpec, rightSpec);

            FillDirectoryInfo(info);
        }

        /// <summary>
        /// Both sides' children are fetched through a provider built for the left member's server,
        /// which the same-repository check in FillDiffInfo makes valid for the right side too. The
        /// tool is looked up as a text-file tool with an empty path.
        /// </summary>
        static void FillDirectoryInfo(DiffInfo info)
        {
            info.Type = EnumRevisionType.enDirectory;

            DiffDirectoryDataProvider provider =
                DiffDirectoryDataProvider.Build(info.Left.repInfo.Server);

            info.Left.children = provider.GetChildren(info.Left, true);
            info.Right.children = provider.GetChildren(info.Right, true);

            info.Tool = GetDiffTool(EnumRevisionType.enTextFile, string.Empty);
        }

        /// <summary>
        /// Gets a file for each side first. When symlinks are supported, each symlink side is
        /// replaced by a temporary file holding its target and the diff type becomes text, so a
        /// text tool compares the targets.
        /// </summary>
        static void FillFileInfo(DiffInfo info, string encoding)
        {
            info.Left.file = GetFile(info.Left);
            info.Right.file = GetFile(info.Right);
            info.Type = info.Left.type;

            if (SymlinkSupport.IsUnixOrEnabled())
            {
                if (IsSymbolicLink(info.Left))
                {
                    info.Left.file = BaseServices.Symlink.WriteTargetToTmpFile(
                        info.Left.file);
                    info.Type = EnumRevisionType.enTextFile;
                }

                if (IsSymbolicLink(info.Right))
                {
                    info.Right.file = BaseServices.Symlink.WriteTargetToTmpFile(
                        info.Right.file);

                    info.Type = EnumRevisionType.enTextFile;
                }
            }

            // The tool is chosen from the final type and the left file, after any symlink
            // replacement.
            info.Tool = GetDiffTool(info.Type, info.Left.file);
        }

        /// <summary>
        /// Returns the first configured tool, and throws NO_DIFFTOOL_DEFINED when the configuration
        /// has none.
        /// </summary>
        static string GetDiffTool(EnumRevisionType type, string path)
        {
            DiffToolData toolData =
                ClientConfig.Get().GetDiffTools(type, path);

            if (toolData == null || toolData.Tools == null || toolData.Tools.Length == 0)
                throw new CmClientException("NO_DIFFTOOL_DEFINED");

            return toolData.Tools[0];
        }

        /// <summary>
        /// Local members are used in place. Others are downloaded into a new temporary file with
        /// the member's extension. If the downloader reports nothing downloaded,
        /// REVDATANOTFOUND_FOR_SPEC is thrown instead of returning an empty path.
        /// </summary>
        static string GetFile(DiffMember member)
        {
            if (member.IsLocal())
                return member.path;

            string fileExt = member.fileExt;

            string targetFile = BaseServices.GetTmpFilePathWithExtension(fileExt);

            FileDownloader downloader = new FileDownloader();

            downloader.Download(
                CmConnection.Get().GetItemHandler(member.repInfo.Server),
                member.repInfo.GetRepSpec(),
                member.revInfo,
                targetFile);

            downloader.DownloadAll();

            if (downloader.GetDownloadedFiles() == null
                || downloader.GetDownloadedFiles().Count == 0)
            {
                throw new CmClientException("REVDATANOTFOUND_FOR_SPEC");
            }

            return targetFile;
        }

        /// <summary>
        /// Non-private members rely on the stored revision type. Private ones are checked on disk,
        /// and an empty path counts as not a symlink.
        /// </summary>
        static bool IsSymbolicLink(DiffMember member)
        {
            if (!member.IsPrivate())
                return member.revInfo.Type == EnumRevisionType.enSymLink;

            if (string.IsNullOrEmpty(member.path))
                return false;

            return Codice.Client.Common.Platform.IsSymlink(member.path);
        }

        /// <summary>
        /// Creating the file and disposing the stream at once leaves a zero-length file on disk
        /// with no open handle.
        /// </summary>
        static string CreateEmptyFile(string fileExt)
        {
            string result = BaseServices.GetTmpFilePathWithExtension(fileExt);

            using (FileStream fs = File.Create(result)) { }

            return result;
        }
    }
}
