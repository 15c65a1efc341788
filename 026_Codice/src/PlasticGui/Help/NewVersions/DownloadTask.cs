/*
 * Downloads a release installer over HTTP into a fixed folder under the system temp directory,
 * reporting progress and honouring cancellation along the way. Download and
 * GetDownloadedInstallerPath both open a response first and take the file name from the final
 * response URI. They then compare any existing file's length with the response's ContentLength to
 * decide whether the installer is already complete. Download streams the body through
 * CopyStreamTo, which polls the shared cancellation token between chunks and feeds Progress.
 * Afterwards it deletes every other file in that folder, so only the newest installer remains.
 */
using System;
using System.IO;
using System.Net;

using Codice.Client.Common;

namespace PlasticGui.Help.NewVersions
{
    public static class DownloadTask
    {
        /// <summary>
        /// Returns the installer path, or null only when cancellation is seen before any bytes are
        /// read. A file already on disk with exactly ContentLength bytes is returned as is, without
        /// downloading. When the server sends no length, ContentLength is -1 and no file can match,
        /// so the body is fetched again.
        /// </summary>
        internal static string Download(
            string releaseUri,
            Progress progress,
            IDownloadCancellationToken downloadCancellationToken)
        {
            using (WebResponse response = GetWebResponse(releaseUri))
            {
                // ResponseUri is the address after any redirects, so the name comes from where the
                // file was actually served; a path ending in "/x/setup.exe" gives "setup.exe".
                string fileName = GetReleaseFileName(
                    response.ResponseUri.AbsolutePath);

                if (downloadCancellationToken.IsCancelled())
                    return null;

                string installerDir = GetPlasticUpgradeDirectory();
                string destinationFile = Path.Combine(installerDir, fileName);

                if (!Directory.Exists(installerDir))
                    Directory.CreateDirectory(installerDir);

                // A file with a different length is treated as a partial download and removed
                // before a fresh copy is written.
                if (File.Exists(destinationFile))
                {
                    if (new FileInfo(destinationFile).Length ==
                        response.ContentLength)
                        return destinationFile;
                    File.Delete(destinationFile);
                }

                DownloadRelease(
                    response,
                    destinationFile,
                    progress,
                    downloadCancellationToken);

                // A cancelled download leaves no file; the caller still gets its path.
                if (File.Exists(destinationFile))
                    DeleteOldInstallers(installerDir, destinationFile);

                return destinationFile;
            }
        }

        /// <summary>
        /// Checks whether a complete installer for releaseUri is already on disk, without
        /// downloading it. It still makes a request to learn the file name and size, and returns
        /// null when the file is missing or its length differs.
        /// </summary>
        internal static string GetDownloadedInstallerPath(string releaseUri)
        {
            using (WebResponse response = GetWebResponse(releaseUri))
            {
                string fileName = GetReleaseFileName(
                    response.ResponseUri.AbsolutePath);

                string installerDir = GetPlasticUpgradeDirectory();
                string destinationFile = Path.Combine(installerDir, fileName);

                if (File.Exists(destinationFile) &&
                    new FileInfo(destinationFile).Length == response.ContentLength)
                {
                    return destinationFile;
                }

                return null;
            }
        }

        /// <summary>
        /// Shared between the thread running the download and the one asking it to stop;
        /// CopyStreamTo polls IsCancelled once per chunk, so a cancel takes effect at the next
        /// read.
        /// </summary>
        public interface IDownloadCancellationToken
        {
            void CancelDownload();

            bool IsCancelled();
        }

        /// <summary>
        /// Both members are explicit interface implementations, so callers reach them through
        /// IDownloadCancellationToken; the lock makes the flag written by one thread visible to the
        /// thread polling it.
        /// </summary>
        public class DownloadCancellationToken : IDownloadCancellationToken
        {
            void IDownloadCancellationToken.CancelDownload()
            {
                lock (mLock)
                {
                    mbIsCancelled = true;
                }
            }

            bool IDownloadCancellationToken.IsCancelled()
            {
                lock (mLock)
                {
                    return mbIsCancelled;
                }
            }

            private bool mbIsCancelled = false;
            private object mLock = new object();
        }

        static string GetPlasticUpgradeDirectory()
        {
            return Path.Combine(
                Path.GetTempPath(),
                PLASTIC_UPGRADE_DIR);
        }

        static string GetReleaseFileName(string releaseUri)
        {
            return Path.GetFileName(releaseUri);
        }

        static WebResponse GetWebResponse(string fileUri)
        {
            HttpWebRequest fileRequest = (HttpWebRequest)WebRequest.Create(
                new Uri(fileUri));

            return fileRequest.GetResponse();
        }

        static void DownloadRelease(
            WebResponse response,
            string destinationFile,
            Progress progress,
            IDownloadCancellationToken downloadCancellationToken)
        {
            // Progress is restarted with the expected size before the stream opens, so percentages
            // are relative to this response's ContentLength.
            progress.RestartProgress(response.ContentLength);

            try
            {
                using (Stream stream = response.GetResponseStream())
                using (FileStream fileStream = GetFileStream(destinationFile))
                {
                    // A false result means cancellation. The file is deleted while fileStream is
                    // still open, which GetFileStream permits by opening it with FileShare.Delete.
                    if (!CopyStreamTo(
                            stream,
                            fileStream,
                            progress,
                            downloadCancellationToken))
                        File.Delete(destinationFile);
                }
            }
            catch (Exception e)
            {
                // Any failure while reading or writing removes the partial file before the
                // exception reaches the caller.
                File.Delete(destinationFile);
                throw e;
            }
        }

        static bool CopyStreamTo(
            Stream source,
            Stream destination,
            Progress progress,
            IDownloadCancellationToken downloadCancellationToken)
        {
            // One buffer of CHUNK_SIZE bytes is reused for every read; Read may return fewer bytes
            // than that, and only count bytes are written.
            byte[] buffer = new byte[CHUNK_SIZE];
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Checked after a read and before the write, so the chunk read when cancellation
                // is noticed is never written; returning false tells DownloadRelease to delete the
                // file.
                if (downloadCancellationToken.IsCancelled())
                    return false;

                destination.Write(buffer, 0, count);
                progress.IncrementCurrent(count);
            }

            return true;
        }

        static FileStream GetFileStream(string path)
        {
            return File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete);
        }

        /// <summary>
        /// Removes every file in the installer folder except the one just downloaded. Paths are
        /// compared as exact strings, which match because both are built from the same
        /// installerDir.
        /// </summary>
        static void DeleteOldInstallers(
            string installerDir,
            string newInstallerPath)
        {
            foreach (string path in Directory.EnumerateFiles(installerDir))
            {
                if (path.Equals(newInstallerPath))
                    continue;

                File.Delete(path);
            }
        }

        const string PLASTIC_UPGRADE_DIR = "plasticupgrade";
        const int CHUNK_SIZE = 1073741824;
    }
}
