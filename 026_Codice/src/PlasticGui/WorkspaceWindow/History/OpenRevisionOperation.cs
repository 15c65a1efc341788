/*
 * Opens history revisions outside the workspace: with the default program, with a chosen
 * executable, or with an external tool. Each revision is first downloaded to the system temp
 * folder on a worker, then the open or launch step runs in the after-operation delegate. Each
 * revision gets its own waiter, so revisions are handled one by one and a failure on one does not
 * stop the others. A download error is shown and the open step is skipped.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticGui.WorkspaceWindow.History
{
    public static class OpenRevisionOperation
    {
        public static void Open(
            RepositorySpec repSpec,
            string fileName,
            List<HistoryRevision> revisions)
        {
            // A null or empty list does nothing.
            if (revisions == null || revisions.Count == 0)
                return;

            foreach (HistoryRevision rev in revisions)
                OpenRevision(repSpec, fileName, rev);
        }

        public static void OpenWith(
            RepositorySpec repSpec,
            string exePath,
            string fileName,
            List<HistoryRevision> revisions)
        {
            if (revisions == null || revisions.Count == 0)
                return;

            // With no executable there is nothing to open the files with, so nothing is
            // downloaded.
            if (string.IsNullOrEmpty(exePath))
                return;

            foreach (HistoryRevision rev in revisions)
                OpenWithRevision(repSpec, fileName, rev, exePath);
        }

        public static void OpenRevision(
            RepositorySpec repSpec,
            string fileName,
            HistoryRevision revision)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The path is assigned on the worker and only read after the worker has
                    // finished.
                    path = DownloadRevisionToTmpPath(repSpec, fileName, revision);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    OpenOperation.OpenFile(path);
                });
        }

        public static void LaunchExternalToolOnRevisions(
            RepositorySpec repSpec,
            string wkPath,
            string fileName,
            List<HistoryRevision> revisions,
            ExternalTool tool)
        {
            if (revisions == null || revisions.Count == 0)
                return;

            foreach (HistoryRevision rev in revisions)
            {
                DoLaunchExternalToolOnRevision(
                    repSpec, wkPath, fileName, rev, tool);
            }
        }

        static void DoLaunchExternalToolOnRevision(
            RepositorySpec repSpec,
            string wkPath,
            string fileName,
            HistoryRevision revision,
            ExternalTool tool)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    path = DownloadRevisionToTmpPath(repSpec, fileName, revision);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The repository spec is passed to the tool as text, along with the workspace
                    // path.
                    LaunchExternalToolOperation.Run(tool, path, repSpec.ToString(), wkPath);
                });
        }

        static void OpenWithRevision(
            RepositorySpec repSpec,
            string fileName,
            HistoryRevision revision,
            string exePath)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    path = DownloadRevisionToTmpPath(repSpec, fileName, revision);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    OpenOperation.OpenFileWith(exePath, path);
                });
        }

        /// <summary>
        /// Writes the revision's content to the temp path and returns that path; the same file and
        /// changeset always reuse the same path, overwriting the earlier copy.
        /// </summary>
        static string DownloadRevisionToTmpPath(
            RepositorySpec repSpec,
            string name,
            HistoryRevision revision)
        {
            string tmpFileName = GetTmpFileNameBasedOnRevisionName(name, revision);

            Plastic.API.GetRevisionDataToFile(repSpec, revision, tmpFileName);

            return tmpFileName;
        }

        /// <summary>
        /// The changeset goes between the name and the extension, so "main.cs" at changeset 42
        /// becomes "main_42.cs" in the temp folder and keeps its extension for the program that
        /// opens it.
        /// </summary>
        static string GetTmpFileNameBasedOnRevisionName(
            string name,
            HistoryRevision revision)
        {
            string tempFileName = Path.GetFileNameWithoutExtension(name) + REVISION_NUMBER_SEPARATOR +
                revision.ChangeSet + Path.GetExtension(name);

            return Path.Combine(Path.GetTempPath(), tempFileName);
        }

        const string REVISION_NUMBER_SEPARATOR = "_";
    }
}
