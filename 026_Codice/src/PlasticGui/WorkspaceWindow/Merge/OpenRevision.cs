/*
 * Opens the content of a merge difference's revision. It downloads the revision to a temporary
 * file during a waiter operation, then hands that file to OpenOperation, or displays the exception
 * if the download failed.
 */
using System.IO;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using PlasticGui.WorkspaceWindow.Items;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class OpenRevision
    {
        /// <summary>
        /// path is assigned in the thread delegate and read only in the after-operation delegate,
        /// and only when waiter.Exception is null.
        /// </summary>
        public static void ForDifference(RepositorySpec repSpec, Difference difference)
        {
            string path = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    path = DownloadRevisionToTmpPath(repSpec, difference.Path, difference.RevInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception == null)
                    {
                        OpenOperation.OpenFile(path);
                        return;
                    }

                    ExceptionsHandler.DisplayException(waiter.Exception);
                });
        }

        static string DownloadRevisionToTmpPath(RepositorySpec repSpec, string name, RevisionInfo revision)
        {
            string tmpPath = GetTmpFileNameBasedOnRevisionName(name, revision);

            Plastic.API.GetRevisionDataToFile(repSpec, revision, tmpPath);
            return tmpPath;
        }

        /// <summary>
        /// Joins the base name, changeset and revision id with underscores, keeping the original
        /// extension or using .txt for directories. For example, src/Foo.cs with changeset 12 and
        /// id 345 gives Foo_12_345.cs in the temp directory.
        /// </summary>
        static string GetTmpFileNameBasedOnRevisionName(string path, RevisionInfo revision)
        {
            string name = Path.GetFileNameWithoutExtension(path) + REVISION_NUMBER_SEPARATOR
                                                                 + revision.Changeset + REVISION_NUMBER_SEPARATOR
                                                                 + revision.Id
                                                                 + (revision.Type == EnumRevisionType.enDirectory
                                                                        ? ".txt"
                                                                        : Path.GetExtension(path));

            return Path.Combine(Path.GetTempPath(), name);
        }

        const string REVISION_NUMBER_SEPARATOR = "_";
    }
}
