/*
 * Handles a clicked link to a file at a repository changeset. It parses the URI into a repository
 * spec, a file path and a changeset, then loads all known workspaces on a background thread. It
 * picks a workspace for the same repository, preferring one that already holds the file on disk;
 * failing that, it creates a new Gluon workspace with a free name and path. It then opens a window
 * for the chosen workspace, downloads the file first when the workspace lacks it, and focuses the
 * explorer on the file and changeset. Each background step runs through a thread waiter whose
 * after-operation callback hides progress and shows any exception, which ends the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;
using HttpUtility = System.Web.HttpUtility;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class ProcessFilePlasticLink
    {
        /// <summary>
        /// UI pieces returned by the launcher for an opened workspace; the download step uses them
        /// for progress, errors and the final focus.
        /// </summary>
        public class WorkspaceWindow
        {
            public Explorer.IUpdateProgress UpdateProgressPanel;
            public PlasticGui.IProgressControls ProgressControls;
            public IGuiMessage GuiMessage;
            public IWorkspaceWindow IWorkspaceWindow;
        }

        public interface IWorkspaceWindow
        {
            void FocusWorkspaceExplorerPath(string filePath, string changeset);
        }

        /// <summary>
        /// Abstracts the file existence test used when choosing a workspace; the shorter
        /// ProcessLink overload supplies ExistFile, which checks the real file system.
        /// </summary>
        public interface IExistFile
        {
            bool ForPath(string filePath);
        }

        public interface ILaunchWorkspaceWindow
        {
            WorkspaceWindow ForWkInfo(WorkspaceInfo wkInfo);
        }

        public static void ProcessLink(
            string link,
            PlasticGui.IProgressControls workspaceExplorerDialogProgressControls,
            IGuiMessage workspaceExplorerDialogGuiMessage,
            ILaunchWorkspaceWindow launchWorkspaceWindow,
            string workspaceRootPath)
        {
            ProcessLink(
                link,
                new ExistFile(),
                workspaceExplorerDialogProgressControls,
                workspaceExplorerDialogGuiMessage,
                launchWorkspaceWindow,
                workspaceRootPath);
        }

        public static void ProcessLink(
            string link,
            IExistFile existFile,
            PlasticGui.IProgressControls workspaceExplorerDialogProgressControls,
            IGuiMessage workspaceExplorerDialogGuiMessage,
            ILaunchWorkspaceWindow launchWorkspaceWindow,
            string workspaceRootPath)
        {
            Uri uri;
            // The Uri constructor throws on a malformed link before any progress is shown.
            uri = new Uri(link);

            RepositorySpec repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(
                uri,
                "changesets");

            TrackFeatureUseEvent.For(repSpec, "click gluon file plastic link");

            string filePath = GetPathFromUri(uri);

            string changeset = GetChangesetFromUri(uri);

            // The start value is overwritten by GetExistingWorkspaceForRepo in the after-operation
            // callback before anyone reads it.
            bool needsDownload = true;

            //do ui things
            workspaceExplorerDialogProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingWorkspaces));

            // Assigned on the worker thread and read only in the after-operation delegate, which
            // runs once the worker has finished.
            List<WorkspaceGuiEntry> workspaces = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    workspaces = PlasticGui.Plastic.API.GetAllWorkspaces();
                },
                /*afterOperationDelegate*/ delegate
                {
                    workspaceExplorerDialogProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            workspaceExplorerDialogGuiMessage, waiter.Exception);
                        return;
                    }

                    WorkspaceInfo wkInfo = GetExistingWorkspaceForRepo(
                        workspaces, repSpec, filePath, existFile, out needsDownload);

                    if (wkInfo != null)
                    {
                        OpenWorkspace(wkInfo, filePath, changeset,
                            launchWorkspaceWindow, needsDownload);
                    }
                    else
                    {
                        // All existing workspace infos are passed so that the generated name does
                        // not clash with any of them.
                        CreateWorkspaceAndOpen(
                            repSpec, filePath, changeset, workspaces.Select(
                                wkEntry => wkEntry.Info).ToArray(),
                            workspaceExplorerDialogProgressControls,
                            workspaceExplorerDialogGuiMessage,
                            launchWorkspaceWindow,
                            needsDownload,
                            workspaceRootPath);
                    }
                });
        }

        static void CreateWorkspaceAndOpen(
            RepositorySpec repSpec,
            string filePath,
            string changeset,
            WorkspaceInfo[] existingWorkspaces,
            PlasticGui.IProgressControls workspaceExplorerDialogProgressControls,
            IGuiMessage workspaceExplorerDialogGuiMessage,
            ILaunchWorkspaceWindow launchWorkspaceWindow,
            bool needsDownload,
            string workspaceRootPath)
        {
            // The new name derives from the repository name and avoids every existing workspace
            // name; the path is then derived from that name under the given root.
            string workspaceName = CreateWorkspaceDialogUserAssistant.GetNonExistingWkName(
                repSpec.Name, existingWorkspaces);

            string workspacePath = CreateWorkspaceDialogUserAssistant.GetNonExistingWkPath(
                workspaceName, workspaceRootPath);

            workspaceExplorerDialogProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreatingWorkspace, 
                    workspaceName));

            WorkspaceInfo wkInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The repository is given as name@server, the same form CompareRepSpecNames
                    // matches, so this workspace is found by the same-repository lookup next time.
                    wkInfo = PlasticGui.Plastic.API.CreateWorkspace(
                        workspacePath, workspaceName, repSpec.Name + '@' + repSpec.Server);
                    PlasticGui.Plastic.API.SetAsGluonWorkspace(wkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    workspaceExplorerDialogProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            workspaceExplorerDialogGuiMessage, waiter.Exception);
                        return;
                    }

                    // When this method is reached, needsDownload is always true, because
                    // GetExistingWorkspaceForRepo sets it to true whenever it returns no
                    // workspace.
                    OpenWorkspace(wkInfo, filePath, changeset,
                        launchWorkspaceWindow, needsDownload);
                });
        }

        static void OpenWorkspace(
            WorkspaceInfo wkInfo,
            string filePath,
            string changeset,
            ILaunchWorkspaceWindow launchWorkspaceWindow,
            bool needsDonwload)
        {
            // A file path that resolves outside the workspace root, for example through ".."
            // segments, ends the flow without any message.
            if (!IsInsideWorkspace(wkInfo.ClientPath, filePath))
                return;

            WorkspaceWindow workspaceWindow = launchWorkspaceWindow.ForWkInfo(wkInfo);

            // A null window from the launcher also ends the flow quietly.
            if (workspaceWindow == null)
                return;

            if (needsDonwload)
            {
                DownloadFileAndFocus(
                    filePath, changeset, wkInfo, workspaceWindow);
            }
            else
                FocusFileAndChangeset(
                    wkInfo, filePath, changeset, workspaceWindow);
        }

        static void DownloadFileAndFocus(
            string filePath,
            string changeset,
            WorkspaceInfo wkInfo,
            WorkspaceWindow workspaceWindow)
        {
            ConfiguredPath pathSpecToUpdate = new ConfiguredPath(filePath, true);

            List<ConfiguredPath> filePaths = new List<ConfiguredPath>();
            filePaths.Add(pathSpecToUpdate);

            // The cancelable panel is shown before the worker starts and is closed in the
            // after-operation delegate, whether or not the download failed.
            workspaceWindow.UpdateProgressPanel.ShowCancelableProgress();

            // Captures the start time so the progress calculator can derive speed and remaining
            // time.
            BuildProgressSpeedAndRemainingTime.ProgressData progressState =
                new BuildProgressSpeedAndRemainingTime.ProgressData(DateTime.Now);

            UpdateProgress updateProgress = new UpdateProgress();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    PlasticGui.Plastic.API.DownloadFileFromPath(filePaths, wkInfo, updateProgress);
                },
                /*afterOperationDelegate*/ delegate
                {
                    workspaceWindow.UpdateProgressPanel.EndProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(workspaceWindow.GuiMessage,
                            waiter.Exception);
                        return;
                    }

                    FocusFileAndChangeset(
                        wkInfo, filePath, changeset, workspaceWindow);
                },
                /*progressControlOperationDelegate*/ delegate
                {
                    // Runs repeatedly while the download is in progress; a cancel request shows a
                    // notification, but the panel keeps refreshing until the worker ends.
                    if (updateProgress == null)
                        return;

                    if (updateProgress.IsCanceled)
                    {
                        workspaceWindow.ProgressControls.ShowNotification(
                            PlasticLocalization.GetString(PlasticLocalization.Name.Canceling));
                    }

                    workspaceWindow.UpdateProgressPanel.RefreshProgress(
                        updateProgress,
                            UpdateProgressDataCalculator.CalculateProgressForWorkspaceUpdate(
                                wkInfo.ClientPath,
                                updateProgress,
                                progressState));
                });
        }

        static void FocusFileAndChangeset(
            WorkspaceInfo wkInfo,
            string filePath,
            string changeset,
            WorkspaceWindow workspaceWindow)
        {
            // The link path starts with '/', so it is appended directly to the client path and
            // GetFullPath normalises the result; for example, "C:\wk" + "/assets/a.fbx" becomes
            // "C:\wk\assets\a.fbx" on Windows.
            workspaceWindow.IWorkspaceWindow.FocusWorkspaceExplorerPath(
                Path.GetFullPath(wkInfo.ClientPath + filePath), changeset);
        }

        /// <summary>
        /// Walks the segments from last to first, prepending each one without its slashes, and
        /// stops at a segment equal to "path". For example, "/path/assets/My%20Files/cake.fbx"
        /// gives "/assets/My%20Files/cake.fbx", which decodes to "/assets/My Files/cake.fbx".
        /// Without a "path" segment, every segment is taken; the empty root segment adds an extra
        /// slash, which TrimStart removes. Decoding happens once on the joined string.
        /// </summary>
        static string GetPathFromUri(Uri uri)
        {
            // 0 - "/"
            // 1 - "assets/"
            // 2 - "SourceFiles/"
            // 3 - "weddingcake.fbx"

            string filePath = string.Empty;

            for (int i = uri.Segments.Length - 1; i >= 0; i--)
            {
                if (uri.Segments[i].Trim('/').Equals("path"))
                {
                    break;
                }

                filePath = '/' + uri.Segments[i].Trim('/') + filePath;
            }

            return '/' + HttpUtility.UrlDecode(filePath.TrimStart('/'));
        }

        /// <summary>
        /// Returns the segment after the exact segment "changesets/" without its slash; for
        /// example, ".../changesets/2001/..." gives "2001". Without that segment, IndexOf gives -1,
        /// so the first segment is read, which is "/" for an absolute path and trims to an empty
        /// string.
        /// </summary>
        static string GetChangesetFromUri(Uri uri)
        {
            // 0 - "/"
            // 1 - "changesets/"
            // 2 - "2001"
            // 3 - "?path=assets/SourceFiles/weddingcake.fbx"
            int indexOfChangesetsSegment = Array.IndexOf(uri.Segments, "changesets/");

            return uri.Segments[indexOfChangesetsSegment + 1].Trim(new char[] { '/' });
        }

        /// <summary>
        /// Makes two passes in list order. The first pass looks for a workspace of the same
        /// repository that already has the file, and needs no download. The second pass takes the
        /// first workspace of that repository and needs a download. With no match, it returns null
        /// with needDownload set to true.
        /// </summary>
        static WorkspaceInfo GetExistingWorkspaceForRepo(
            IList<WorkspaceGuiEntry> wkEntries,
            RepositorySpec repSpec,
            string filePath,
            IExistFile existFile,
            out bool needDownload)
        {
            WorkspaceGuiEntry wkEntry = wkEntries.FirstOrDefault(
                delegate(WorkspaceGuiEntry aWkEntry)
                {
                    return CompareRepSpecNames(aWkEntry.RepSpec, repSpec) &&
                        LocalFileExist(existFile, aWkEntry, filePath);
                });

            if (wkEntry != null)
            {
                needDownload = false;
                return wkEntry.Info;
            }

            wkEntry = wkEntries.FirstOrDefault(
                delegate(WorkspaceGuiEntry aWkEntry)
                {
                    return CompareRepSpecNames(aWkEntry.RepSpec, repSpec);
                });

            needDownload = true;
            return wkEntry != null ? wkEntry.Info : null;
        }

        /// <summary>
        /// Compares the entry's repository string against name@server, ignoring case; for example,
        /// "Game@Host:8087" matches a spec with name "game" and server "host:8087".
        /// </summary>
        static bool CompareRepSpecNames(string repSpecString, RepositorySpec repSpec)
        {
            return repSpecString.Equals(repSpec.Name + '@' + repSpec.Server,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The containment check runs first, so the existence probe never looks at a path outside
        /// the workspace.
        /// </summary>
        static bool LocalFileExist(
            IExistFile existFile, WorkspaceGuiEntry wkEntry, string filePath)
        {
            if (!IsInsideWorkspace(wkEntry.Info.ClientPath, filePath))
                return false;

            return existFile.ForPath(Path.GetFullPath(
                wkEntry.Info.ClientPath + filePath));
        }

        /// <summary>
        /// Normalises both paths and trims trailing separators. The path counts as inside if it
        /// equals the root or starts with the root plus a separator. Appending that separator stops
        /// "C:\wk2\a" from counting as inside "C:\wk". For example, "C:\wk" + "/../other/a"
        /// resolves to "C:\other\a" and is rejected.
        /// </summary>
        static bool IsInsideWorkspace(string clientPath, string filePath)
        {
            string root = Path.GetFullPath(clientPath).TrimEnd(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(clientPath + filePath).TrimEnd(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (fullPath.Equals(root, StringComparison.OrdinalIgnoreCase))
                return true;

            return fullPath.StartsWith(
                root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Default existence check, backed by File.Exists.
    /// </summary>
    internal class ExistFile : ProcessFilePlasticLink.IExistFile
    {
        bool ProcessFilePlasticLink.IExistFile.ForPath(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
