/*
 * Keeps a local workspace copy of a server's global configuration repository. Once a download
 * succeeds for a server, later calls skip it. The number of requests to a server is limited after
 * failures. Checks and downloads lock on the object mServerLock returns for the server. A download
 * goes through four steps: the downloaded set, the back-off in ConcurrentRequestControl, a check
 * that the repository exists, then creating the workspace if its folder is missing and
 * fast-updating it. Success marks the server as downloaded and clears its back-off. A failed check
 * or download blocks requests for one minute and a missing repository for five, by default.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class ServerConfigDownloader
    {
        /// <summary>
        /// The downloaded set is checked first so an already fetched server costs no round trip.
        /// The availability check applies the back-off before any download is attempted.
        /// </summary>
        internal void DownloadPlasticGlobalConfigIfNeeded(string server, string serverConfigWkPath)
        {
            lock (mServerLock.Get(server))
            {
                if (IsAlreadyDownloaded(server))
                    return;

                if (!IsGlobalConfigRepositoryAvailable(server))
                    return;

                TryDownload(server, serverConfigWkPath);
            }
        }

        /// <summary>
        /// Unlike the download path, this ignores the downloaded set, so it can query the server
        /// again after a download. A failure or a missing repository still starts a back-off.
        /// </summary>
        internal bool IsGlobalConfigAvailable(string server)
        {
            lock (mServerLock.Get(server))
            {
                return IsGlobalConfigRepositoryAvailable(server);
            }
        }

        bool IsGlobalConfigRepositoryAvailable(string server)
        {
            // While a back-off deadline is pending, the answer is false without contacting the
            // server.
            if (!mRequestControl.IsRequestAllowed(server))
                return false;

            bool bExists;
            // A check that throws counts as Failed, a short wait. A check that succeeds but finds
            // no repository counts as NotExisting, a longer wait. A positive check alone does not
            // clear the entry.
            if (!TryCheckPlasticGlobalConfigReposExists(
                mBaseCommandsImpl, server, out bExists))
            {
                mRequestControl.Failed(server);
                return false;
            }

            if (!bExists)
            {
                mRequestControl.NotExisting(server);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception from creation or update records a failure. The server stays out of the
        /// downloaded set, so a later call retries once the back-off expires.
        /// </summary>
        void TryDownload(string server, string serverConfigWkPath)
        {
            try
            {
                if (!Directory.Exists(serverConfigWkPath))
                {
                    CreateServerConfigWorkspace(
                        mBaseCommandsImpl, serverConfigWkPath, server);
                }

                FastUpdateServerConfigWorkspace(
                    mBaseCommandsImpl, serverConfigWkPath, server);

                // The server is marked only after the update returns, so a partial download is
                // never treated as complete.
                SetDownloaded(server);
                mRequestControl.Success(server);
            }
            catch (Exception ex)
            {
                mRequestControl.Failed(server);
                LogException(ex,
                    "Unable to download the Unity VCS global configuration from server '{0}'",
                    server);
            }
        }

        /// <summary>
        /// Holds a per-server back-off table whose values are the TickCount after which requests
        /// may resume. All members lock the dictionary, so calls from different server locks do not
        /// race on it.
        /// </summary>
        public class ConcurrentRequestControl
        {
            public void SetInvalidateTime(
                int failedInvalidateTime, int notExistingInvalidateTime)
            {
                lock (mInvalidRequests)
                {
                    mFailedInvalidateTime = failedInvalidateTime;
                    mNotExistingInvalidateTime = notExistingInvalidateTime;
                }
            }

            public bool IsRequestAllowed(string server)
            {
                lock (mInvalidRequests)
                {
                    if (!mInvalidRequests.ContainsKey(server))
                        return true;

                    // Example: a failure at TickCount 10,000 with the default 60,000 ms stores
                    // 70,000. Requests are refused until TickCount exceeds 70,000.
                    return Environment.TickCount > mInvalidRequests[server];
                }
            }

            public void Success(string server)
            {
                lock (mInvalidRequests)
                {
                    if (!mInvalidRequests.ContainsKey(server))
                        return;

                    mInvalidRequests.Remove(server);
                }
            }

            public void Failed(string server)
            {
                lock (mInvalidRequests)
                {
                    // This overwrites any earlier deadline. With the defaults, a failure after a
                    // not-existing result shortens the wait from five minutes to one.
                    mInvalidRequests[server] = Environment.TickCount + mFailedInvalidateTime;
                }
            }

            public void NotExisting(string server)
            {
                lock (mInvalidRequests)
                {
                    mInvalidRequests[server] = Environment.TickCount + mNotExistingInvalidateTime;
                }
            }

            /// <summary>
            /// The defaults are 60,000 ms and 300,000 ms. SetInvalidateTime replaces both under the
            /// dictionary lock.
            /// </summary>
            int mFailedInvalidateTime = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
            int mNotExistingInvalidateTime = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            Dictionary<string, int> mInvalidRequests = new Dictionary<string, int>();
        }

        bool IsAlreadyDownloaded(string server)
        {
            lock (mDownloadedServerConfigs)
            {
                return mDownloadedServerConfigs.ContainsKey(server);
            }
        }

        void SetDownloaded(string server)
        {
            lock (mDownloadedServerConfigs)
            {
                mDownloadedServerConfigs.Add(server, true);
            }
        }

        /// <summary>
        /// The repository spec is "plastic-global-config@&lt;server&gt;". The new workspace is then
        /// passed to RmWorkspace. FastUpdateServerConfigWorkspace later resolves it again from the
        /// same path.
        /// </summary>
        static void CreateServerConfigWorkspace(
            BaseCommandsImpl baseCommands,
            string serverConfigWkPath,
            string server)
        {
            baseCommands.MkWorkspace(
                serverConfigWkPath,
                NormalizeWkName(serverConfigWkPath),
                string.Format("{0}@{1}", GLOBAL_CONFIG_REPO_NAME, server));

            baseCommands.RmWorkspace(
                baseCommands.GetWorkspaceFromPath(serverConfigWkPath),
                true);
        }

        /// <summary>
        /// Only the last path segment is used. Each character in InvalidCharsForObjectsNames
        /// becomes '-', so if ':' is listed, a folder named "srv:1234" becomes "srv-1234".
        /// </summary>
        static string NormalizeWkName(string serverConfigWkPath)
        {
            string result = Path.GetFileName(serverConfigWkPath);

            foreach (char invalidChar in ArgumentsCheck.InvalidCharsForObjectsNames)
            {
                result = result.Replace(invalidChar, '-');
            }

            return result;
        }

        static void FastUpdateServerConfigWorkspace(
            BaseCommandsImpl baseCommands,
            string serverConfigWkPath,
            string server)
        {
            WorkspaceInfo wkInfo = baseCommands.GetWorkspaceFromPath(serverConfigWkPath);

            // When the workspace's changeset has been deleted, the folder is wiped and recreated
            // so the update starts from a fresh workspace.
            if (IsWorkspaceChangesetDeleted.Check(wkInfo))
            {
                Directory.Delete(serverConfigWkPath, true);
                CreateServerConfigWorkspace(
                    baseCommands, serverConfigWkPath, server);
            }

            baseCommands.Update(
                serverConfigWkPath, null,
                UpdateFlags.UpdateCloaked | UpdateFlags.Fast,
                null);
        }

        static bool TryCheckPlasticGlobalConfigReposExists(
            BaseCommandsImpl baseCommands,
            string server,
            out bool bExists)
        {
            // bExists is assigned before the try so it is defined when the check throws. Callers
            // rely on the return value to tell a failed check from a missing repository.
            bExists = false;

            try
            {
                bExists = baseCommands.CheckRepositoryExists(server, GLOBAL_CONFIG_REPO_NAME);
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, "Unable to check if global config exists on server '{0}'", server);
                return false;
            }
        }

        /// <summary>
        /// The formatted message goes to debug level and the stack trace to error level.
        /// </summary>
        static void LogException(Exception ex, string message, params object[] args)
        {
            mLog.DebugFormat("{0}: {1}", string.Format(message, args), ex.Message);
            mLog.ErrorFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
        }

        const string GLOBAL_CONFIG_REPO_NAME = "plastic-global-config";

        ConcurrentRequestControl mRequestControl = new ConcurrentRequestControl();

        /// <summary>
        /// Entries are only ever added, never removed, so each server's configuration is fetched
        /// successfully at most once per downloader instance.
        /// </summary>
        Dictionary<string, bool> mDownloadedServerConfigs = new Dictionary<string, bool>();
        ServerLock mServerLock = new ServerLock();
        BaseCommandsImpl mBaseCommandsImpl = new BaseCommandsImpl();
        static readonly ILog mLog = LogManager.GetLogger("IssueTrackerConfiguration");
    }
}
