/*
 * Starts diff viewers for workspace changes, client differences and pairs of revisions. Each
 * public entry point builds a DiffInfo inside a ThreadWaiter operation delegate, resolving
 * revision specs, symbolic names and workspace paths and asking Plastic.API for the diff data. Its
 * after-operation delegate then either displays an exception or passes the result to
 * LaunchDifferences. That method sends binary files meant for the built-in tool to the image
 * launcher when both sides have image extensions, and hands everything else to the external tool
 * launcher. The IsApplicable methods let callers decide whether a diff action can be offered.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using PlasticGui.PreferencesWindow;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffOperation
    {
        /// <summary>
        /// Lets the caller supply an image viewer. LaunchDifferences consults it only for binary
        /// diffs whose tool is the built-in one, and uses it only when both file names pass
        /// IsImageExtension.
        /// </summary>
        public interface IImageDiffLauncher
        {
            bool IsImageExtension(string fileName);

            void LaunchDifferences(DiffInfo diffInfo);
        }

        /// <summary>
        /// Launches an already computed DiffInfo directly, with no background work and no progress
        /// display.
        /// </summary>
        public static void DiffWithPrevious(
            DiffInfo diffInfo,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            LaunchDifferences(diffInfo, xDiffLauncher, imageDiffLauncher);
        }

        /// <summary>
        /// Diffs revision revId against changeset csetId of the same path. Progress is shown before
        /// the work starts and hidden in the after-operation delegate before the error check, so it
        /// also disappears on failure. progressControls is dereferenced without a null check here.
        /// </summary>
        public static void DiffWithPrevious(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string defaultPath,
            string pathForEdition,
            long revId,
            long itemId,
            long csetId,
            IProgressControls progressControls,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.DownloadingRevisions));

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    long revIdFromWorkspace = Plastic.API.GetLoadedRevisionId(wkInfo, repSpec, itemId);

                    // When the revision loaded in the workspace is revId itself and pathForEdition
                    // is not empty, the left side is pathForEdition; otherwise it is a repository
                    // spec resolved from revId.
                    string leftRev = (revIdFromWorkspace != revId || string.IsNullOrEmpty(pathForEdition)) ?
                        RevisionSpecResolver.GetRevSpecBasedOnId(repSpec, revId) :
                        pathForEdition;

                    // For defaultPath /src/a.c and csetId 17 the right side becomes
                    // rev:/src/a.c#cs:17.
                    string rightPath = GetPathSymbolicName(defaultPath, csetId);

                    string filePathExtension = Path.GetExtension(defaultPath);

                    diffInfo = Plastic.API.GetDiffInfo(
                        leftRev, rightPath, defaultPath, filePathExtension, wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Uses no moved counterpart and no progress display.
        /// </summary>
        public static void DiffWorkspaceContent(
            WorkspaceInfo wkInfo,
            ChangeInfo changeInfo,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffWorkspaceContent(
                wkInfo, changeInfo, null,
                null, xDiffLauncher, imageDiffLauncher);
        }

        /// <summary>
        /// Same as the full overload, but with no moved counterpart.
        /// </summary>
        public static void DiffWorkspaceContent(
            WorkspaceInfo wkInfo,
            ChangeInfo changeInfo,
            IProgressControls progressControls,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffWorkspaceContent(
                wkInfo, changeInfo, null,
                progressControls, xDiffLauncher, imageDiffLauncher);
        }

        /// <summary>
        /// Builds the diff from a pending workspace change, passing changedForMoved through to
        /// GetDiffInfo unchanged. progressControls may be null, in which case both showing and
        /// hiding progress are skipped.
        /// </summary>
        public static void DiffWorkspaceContent(
            WorkspaceInfo wkInfo,
            ChangeInfo changeInfo,
            ChangeInfo changedForMoved,
            IProgressControls progressControls,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            if (progressControls != null)
                progressControls.ShowProgress(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DownloadingRevisions));

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    diffInfo = Plastic.API.GetDiffInfo(
                        wkInfo, changeInfo, changedForMoved);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (progressControls != null)
                        progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Diffs one entry of a client diff list against its mount; this path shows no progress.
        /// </summary>
        public static void DiffClientDiff(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            Difference diff,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    diffInfo = Plastic.API.GetDiffInfo(wkInfo, mount, diff);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Diffs two known revisions. For incoming changes, the right side's symbolic name gets the
        /// localized incoming suffix; this happens in the operation delegate, before the launch.
        /// </summary>
        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo leftRev,
            RevisionInfo rightRev,
            string leftDefaultPath,
            string rightDefaultPath,
            bool isIncomingChanges,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    diffInfo = Plastic.API.GetDiffInfo(
                        wkInfo,
                        repSpec,
                        leftRev,
                        rightRev,
                        leftDefaultPath,
                        rightDefaultPath);

                    // Returning here ends only the operation delegate, leaving the symbolic name
                    // unchanged; the launch still happens afterwards.
                    if (!isIncomingChanges)
                        return;

                    diffInfo.Right.symbolicName = GetIncomingSymbolicName(
                        diffInfo.Right.symbolicName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Diffs a repository revision on the left against the item's file in the workspace on the
        /// right. The workspace path is derived from the Difference and the mount point, serves as
        /// both default paths and supplies the extension. For incoming changes, it is the left side
        /// that is marked as incoming.
        /// </summary>
        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            MountPointWithPath mountPoint,
            RevisionInfo leftRev,
            Difference srcDiff,
            bool isIncomingChanges,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    string leftSpec = RevisionSpecResolver.GetRevSpecBasedOnId(
                        mountPoint.RepSpec, leftRev.Id);

                    string workspacePath =
                        CalculateItemWorkspacePath.FromDifference(
                            wkInfo, mountPoint, srcDiff);

                    // The left label is only the changeset, for example cs:17, while the right
                    // label is the localized workspace revision key.
                    string symbolicName = GetChangesetSymbolicName(leftRev.Changeset);

                    string rightRev = PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceRevisionKey);

                    string filePathExtension = Path.GetExtension(workspacePath);

                    diffInfo = Plastic.API.GetDiffInfo(
                         leftSpec, workspacePath,
                         symbolicName, rightRev,
                         workspacePath, workspacePath, filePathExtension, wkInfo);

                    if (!isIncomingChanges)
                        return;

                    diffInfo.Left.symbolicName = GetIncomingSymbolicName(
                        diffInfo.Left.symbolicName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Works like the workspace overload of DiffRevisions, but finds the workspace file from a
        /// repository cm path. The left side is always marked as incoming, whatever the caller
        /// passes.
        /// </summary>
        public static void DiffYoursWithIncoming(
            WorkspaceInfo wkInfo,
            MountPointWithPath mountPoint,
            RevisionInfo leftRev,
            string rightItemCmPath,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    string leftSpec = RevisionSpecResolver.GetRevSpecBasedOnId(
                        mountPoint.RepSpec, leftRev.Id);

                    // Maps the cm path to a local path under wkInfo.ClientPath, using the
                    // platform's directory separator.
                    string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                        wkInfo.ClientPath, rightItemCmPath, Path.DirectorySeparatorChar);

                    string symbolicName = GetChangesetSymbolicName(leftRev.Changeset);

                    string rightRev = PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceRevisionKey);

                    string filePathExtension = Path.GetExtension(workspacePath);

                    diffInfo = Plastic.API.GetDiffInfo(
                         leftSpec, workspacePath,
                         symbolicName, rightRev,
                         workspacePath, workspacePath, filePathExtension, wkInfo);

                    diffInfo.Left.symbolicName = GetIncomingSymbolicName(
                        diffInfo.Left.symbolicName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// Diffs two history revisions of one item. The right side becomes pathForEdition when that
        /// revision is the one loaded in the workspace and the path is not empty, mirroring the
        /// first DiffWithPrevious overload. progressControls is dereferenced without a null check.
        /// </summary>
        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string defaultPath,
            string pathForEdition,
            long itemId,
            HistoryRevision leftRev,
            HistoryRevision rightRev,
            IProgressControls progressControls,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.DownloadingRevisions));

            DiffInfo diffInfo = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    long revIdFromWorkspace = Plastic.API.GetLoadedRevisionId(
                        wkInfo, repSpec, itemId);

                    string leftSpec = RevisionSpecResolver.GetRevSpecBasedOnId(
                        repSpec, leftRev.Id);

                    string rightSpec = (revIdFromWorkspace != rightRev.Id || string.IsNullOrEmpty(pathForEdition)) ?
                        RevisionSpecResolver.GetRevSpecBasedOnId(repSpec, rightRev.Id) :
                        pathForEdition;

                    // Both labels use the rev:path#cs:N form, so defaultPath /a.txt with
                    // changesets 3 and 8 gives rev:/a.txt#cs:3 and rev:/a.txt#cs:8.
                    string defaultLeftPath = GetPathSymbolicName(defaultPath, leftRev.ChangeSet);
                    string defaultRightName = GetPathSymbolicName(defaultPath, rightRev.ChangeSet);
                    string filePathExtension = Path.GetExtension(defaultPath);

                    diffInfo = Plastic.API.GetDiffInfo(
                             leftSpec, rightSpec,
                             defaultLeftPath, defaultRightName,
                             defaultPath, defaultPath, filePathExtension, wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchDifferences(
                        diffInfo,
                        xDiffLauncher,
                        imageDiffLauncher);
                });
        }

        /// <summary>
        /// A workspace change qualifies only if it has diff info, is not added, moved or ignored,
        /// and carries at least one of the change types accepted by IsValidTypeForDiff.
        /// </summary>
        public static bool IsApplicableDiffWorkspaceContent(
            ChangeInfo changeInfo)
        {
            return ChangeInfoType.HasDiffInfo(changeInfo) &&
                   !ChangeInfoType.IsAdded(changeInfo) &&
                   !ChangeInfoType.IsMoved(changeInfo) &&
                   !ChangeInfoType.IsIgnored(changeInfo) &&
                   IsValidTypeForDiff(changeInfo);
        }

        /// <summary>
        /// Directories are excluded; any non-directory difference qualifies.
        /// </summary>
        public static bool IsApplicableDiffClientDiff(Difference diff)
        {
            return !diff.IsDirectory;
        }

        /// <summary>
        /// Finds the workspace that contains wkPath through the workspace handler of the current
        /// connection.
        /// </summary>
        public static WorkspaceInfo GetWorkspaceInfo(string wkPath)
        {
            return CmConnection.Get().GetWorkspaceHandler()
                .GetWorkspaceFromPath(wkPath);
        }

        /// <summary>
        /// A binary file whose tool is built-in goes to the image launcher when one was supplied
        /// and both side names have image extensions. If either name lacks an image extension, the
        /// localized no-diff-tool error is shown instead. Every other case, including a null image
        /// launcher, goes to Plastic.API.LaunchDifferences with the external launcher.
        /// </summary>
        static void LaunchDifferences(
            DiffInfo diffInfo,
            IToolLauncher xDiffLauncher,
            IImageDiffLauncher imageDiffLauncher)
        {
            if (diffInfo.Type == EnumRevisionType.enBinaryFile &&
                IsPlasticTool(diffInfo.Tool) &&
                imageDiffLauncher != null)
            {
                if (imageDiffLauncher.IsImageExtension(diffInfo.Left.file) &&
                    imageDiffLauncher.IsImageExtension(diffInfo.Right.file))
                {
                    imageDiffLauncher.LaunchDifferences(diffInfo);
                    return;
                }

                GuiMessage.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoDiffToolDefined));
                return;
            }

            Plastic.API.LaunchDifferences(diffInfo, xDiffLauncher);
        }

        /// <summary>
        /// The literal built-in tool name counts at once. Any other command line is parsed into
        /// program and arguments and checked with CheckBinaryMerge.
        /// </summary>
        static bool IsPlasticTool(string tool)
        {
            if (tool == "$internal_builtin_tool")
                return true;

            ToolCommand toolCommand = ToolCommandParser.GetToolCommand(tool);
            return Codice.Client.BaseCommands.IsPlasticTool.CheckBinaryMerge(
                toolCommand.Program,
                toolCommand.Arguments);
        }

        static string GetPathSymbolicName(string path, long changeset)
        {
            return "rev:" + path + "#" +
                GetChangesetSymbolicName(changeset);
        }

        /// <summary>
        /// Changeset 17 gives cs:17.
        /// </summary>
        static string GetChangesetSymbolicName(long changeset)
        {
            return "cs:" + changeset.ToString();
        }

        /// <summary>
        /// Appends the localized incoming label after a single space, so cs:17 becomes cs:17
        /// followed by a space and that label.
        /// </summary>
        static string GetIncomingSymbolicName(string symbolicName)
        {
            return string.Format(
                "{0} {1}",
                symbolicName,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncomingSymbolicName));
        }

        /// <summary>
        /// True when the change has at least one of the listed flags set, as tested by
        /// ChangeTypesOperator.ContainsAny.
        /// </summary>
        static bool IsValidTypeForDiff(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes,
                ChangeTypes.Added |
                ChangeTypes.Deleted |
                ChangeTypes.LocallyDeleted |
                ChangeTypes.Changed |
                ChangeTypes.CheckedOut |
                ChangeTypes.Replaced |
                ChangeTypes.LocallyMoved |
                ChangeTypes.Moved);
        }
    }
}
