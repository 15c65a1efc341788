/*
 * Downloads revisions from a diff into temporary files and then opens each file by default, with a
 * chosen program, or with an external tool. Each single-revision method gives its waiter two
 * delegates that share a captured path. The first fetches the revision data to a new file, and the
 * second reports any exception from that step or else opens the file. The list methods pair the
 * repository specs and revisions by index and start one download per pair.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.ExternalTools;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class OpenRevisionOperation
    {
        const string REVISION_NUMBER_SEPARATOR = "_";

        public static void Open(List<RepositorySpec> repSpecs, List<ClientDiffInfo> revisions)
        {
            // A null or empty revision list is a no-op; otherwise the loop runs once per
            // repository spec and uses the revision at the same index.
            if (revisions == null || revisions.Count == 0)
                return;

            for (int i = 0; i < repSpecs.Count; i++)
                OpenRevision(repSpecs[i], revisions[i]);
        }

        public static void OpenWith(List<RepositorySpec> repSpecs, string exePath, List<ClientDiffInfo> revisions)
        {
            if (revisions == null || revisions.Count == 0)
                return;

            // Without a program path there is nothing to open the files with, so nothing is
            // downloaded.
            if (string.IsNullOrEmpty(exePath))
                return;

            for (int i = 0; i < repSpecs.Count; i++)
                OpenWithRevision(repSpecs[i], revisions[i], exePath);
        }

        public static void OpenRevision(RepositorySpec repSpec, ClientDiffInfo revision)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                path = DownloadRevisionToTmpPath(repSpec, revision);
            },
            delegate
            {
                // If the download failed the error is shown and the file is not opened, since the
                // path may not point to a complete file.
                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }

                OpenOperation.OpenFile(path);
            });
        }

        public static void LaunchExternalToolOnRevisions(
            List<RepositorySpec> repSpecs,
            string wkPath,
            List<ClientDiffInfo> revisions,
            ExternalTool tool)
        {
            if (revisions == null || revisions.Count == 0)
                return;

            for (int i = 0; i < repSpecs.Count; i++)
            {
                DoLaunchExternalToolOnRevision(
                     repSpecs[i], wkPath, revisions[i], tool);
            }
        }

        static void DoLaunchExternalToolOnRevision(
            RepositorySpec repSpec,
            string wkPath,
            ClientDiffInfo revision,
            ExternalTool tool)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                path = DownloadRevisionToTmpPath(repSpec, revision);
            },
            delegate
            {
                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }

                // The external tool receives the downloaded file, the repository spec as text, and
                // the workspace path.
                LaunchExternalToolOperation.Run(tool, path, repSpec.ToString(), wkPath);
            });
        }

        static void OpenWithRevision(RepositorySpec repSpec, ClientDiffInfo revision, string exePath)
        {
            string path = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            delegate
            {
                path = DownloadRevisionToTmpPath(repSpec, revision);
            },
            delegate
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
        /// Writes the content of the revision the diff points at into a fresh temporary file and
        /// returns its path.
        /// </summary>
        static string DownloadRevisionToTmpPath(
            RepositorySpec repSpec, ClientDiffInfo revision)
        {
            string filePath = GetTempFileNameBasedOnRevisionPath(revision);

            Plastic.API.GetRevisionDataToFile(
                repSpec, revision.DiffWithMount.Difference.RevInfo, filePath);

            return filePath;
        }

        /// <summary>
        /// The changeset number is put before the extension so the file type stays the same, e.g.
        /// "Foo.cs" at changeset 12 becomes "Foo_12.cs" in a new folder under the temp folder.
        /// Each download gets its own folder, so files with the same name do not collide.
        /// </summary>
        static string GetTempFileNameBasedOnRevisionPath(ClientDiffInfo revision)
        {
            string tempFileName = string.Concat(
                Path.GetFileNameWithoutExtension(revision.PathString),
                REVISION_NUMBER_SEPARATOR,
                revision.DiffWithMount.Difference.RevInfo.Changeset,
                Path.GetExtension(revision.PathString));

            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);

            return Path.Combine(tempDir, tempFileName);
        }
    }
}
