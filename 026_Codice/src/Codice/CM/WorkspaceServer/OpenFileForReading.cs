/*
 * Opens a workspace tree file for reading with retries, and turns reading errors into the
 * exceptions callers throw. Open returns null when the file is missing or empty.
 * HandleReadingException logs the error and picks the exception to raise.
 */
using System;
using System.IO;
using System.Threading;

using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    internal static class OpenFileForReading
    {
        private const int MAX_RETRIES = 5;

        /// <summary>
        /// Each failed attempt closes the partly opened stream, logs, and waits 20 ms; the fifth
        /// failure rethrows the original exception. The existence check runs on every attempt, so a
        /// file removed between attempts gives null.
        /// </summary>
        internal static FileStream Open(string file)
        {
            int retryCount = 0;
            while (true)
            {
                if (!File.Exists(file))
                    return null;

                FileStream fileStream = null;

                try
                {
                    /* Explicitely request the bigger buffer size to make reading faster from Windows */
                    const int BUFFER_SIZE = 81920;
                    // FileShare.Read lets other readers open the file but refuses writers while
                    // this stream is open.
                    fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE);

                    if (fileStream.Length == 0)
                    {
                        fileStream.Close();
                        return null;
                    }

                    // Reading one byte makes a read failure happen here, inside the retry loop;
                    // rewinding then hands the caller a stream at position 0.
                    fileStream.ReadByte();
                    fileStream.Position = 0;
                    return fileStream;
                }
                catch (Exception ex)
                {
                    if (fileStream != null)
                        fileStream.Close();

                    retryCount++;

                    mLog.ErrorFormat(
                        "Workspace tree file '{0}' cannot be openned. Error:{1}",
                        file, ex.Message);

                    // Retry opening the file 5 times before throwing an exception
                    if (retryCount >= MAX_RETRIES)
                        throw;

                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Returns, rather than throws, the exception to raise. ThreadAbortException and a
        /// CmClientException with key "NEWER_WORKSPACE_VERSION" pass through unchanged; anything
        /// else is wrapped as "WKTREE_CORRUPT" with the workspace path.
        /// </summary>
        internal static Exception HandleReadingException(
            Exception ex, string wkPath, string readType)
        {
            mLog.ErrorFormat(
                "Error reading {0} for '{1}'. {2}",
                readType, wkPath, ex.Message);

            mLog.DebugFormat(ex.StackTrace);

            if (ex is ThreadAbortException)
            {
                return ex;
            }

            if (ex is CmClientException &&
                ((CmClientException)ex).KeyMessage == "NEWER_WORKSPACE_VERSION")
                return ex;

            return new CmClientException(ex, "WKTREE_CORRUPT", wkPath);
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }
}
