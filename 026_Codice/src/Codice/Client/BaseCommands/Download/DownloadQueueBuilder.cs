/*
 * Builds per-repository download queues and caches them. Every BuildDownloadQueue overload funnels
 * into the one taking a RepositoryInfo and a decryptor, filling in defaults: symlinks written,
 * thread count from client configuration, and a decryptor chosen by whether the server's cloud
 * organization region is encrypted. That final overload gives one EolConversionFilter to both the
 * Downloader and the DownloadQueue it returns. DownloadQueuesCache keeps built queues and the
 * errors of repositories whose queue could not be built, keyed by repository name and server, all
 * behind a single lock so several download threads can share it.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using PlasticPipe;

namespace Codice.Client.BaseCommands.Download
{
    public static class DownloadQueueBuilder
    {
        /// <summary>
        /// Resolves the spec to repository info through the registered resolver, then applies the
        /// same defaults as the RepositoryInfo overload: symlinks on, no explicit decryptor, pool
        /// size from ClientConfig.
        /// </summary>
        public static DownloadQueue BuildDownloadQueue(
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            IDownloadActions actions,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            return BuildDownloadQueue(
                repInfo,
                itemHandler,
                actions,
                true,
                ClientConfig.Get().GetDownloadPoolSize(),
                null,
                requestExternalDataPath);
        }

        internal static DownloadQueue BuildDownloadQueue(
            RepositoryInfo repInfo,
            IItemHandler itemHandler,
            IDownloadActions actions,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            return BuildDownloadQueue(
                repInfo, 
                itemHandler, 
                actions,
                true,
                ClientConfig.Get().GetDownloadPoolSize(),
                null,
                requestExternalDataPath);
        }

        /// <summary>
        /// Keeps the caller's symlink and thread-count choices but passes a null decryptor, so the
        /// final overload derives one from the server.
        /// </summary>
        internal static DownloadQueue BuildDownloadQueue(
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            IDownloadActions actions,
            bool bWriteSymlinks,
            short downloadThreadsCountPerRepository,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            return BuildDownloadQueue(
                repSpec,
                itemHandler,
                actions,
                bWriteSymlinks,
                downloadThreadsCountPerRepository,
                null,
                requestExternalDataPath);
        }

        internal static DownloadQueue BuildDownloadQueue(
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            IDownloadActions actions,
            bool bWriteSymlinks,
            short downloadThreadsCountPerRepository,
            IDataDecryptor decryptor,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            return BuildDownloadQueue(
                repInfo,
                itemHandler,
                actions,
                bWriteSymlinks,
                downloadThreadsCountPerRepository,
                decryptor,
                requestExternalDataPath);
        }

        internal static DownloadQueue BuildDownloadQueue(
            RepositoryInfo repInfo,
            IItemHandler itemHandler,
            IDownloadActions actions,
            bool bWriteSymlinks,
            short downloadThreadsCountPerRepository,
            IDataDecryptor decryptor,
            ExternalData.RequestExternalDataPath requestExternalDataPath)
        {
            // The same filter instance goes to the Downloader and to the queue, so both share one
            // conversion setup.
            EolConversionFilter eolConverterFilter = EolConversionFilter.Build();

            // A null decryptor is replaced by one looked up for repInfo.Server; a caller-supplied
            // one is used as is.
            if (decryptor == null)
                decryptor = GetDecryptor(repInfo);

            Downloader downloader = new Downloader(
                repInfo, 
                new StandardDataPacketDownloader(repInfo.Id, itemHandler, decryptor),
                actions, 
                eolConverterFilter, 
                requestExternalDataPath,
                bWriteSymlinks);

            return new DownloadQueue(repInfo, downloader, eolConverterFilter, downloadThreadsCountPerRepository);
        }

        /// <summary>
        /// Builds a packet downloader outside any queue, always with the server-derived decryptor.
        /// </summary>
        internal static StandardDataPacketDownloader BuildStandardPackageDownloader(
            RepositoryInfo repInfo, IItemHandler itemHandler)
        {
            return new StandardDataPacketDownloader(repInfo.Id, itemHandler, GetDecryptor(repInfo));
        }

        /// <summary>
        /// Asks the encryption service provider for the server's service, telling it whether
        /// encryption is required.
        /// </summary>
        static IDataDecryptor GetDecryptor(RepositoryInfo repInfo)
        {
            bool isEncryptedNeeded = IsEncryptedNeeded(repInfo.Server);

            return ClientEncryptionServiceProvider.GetEncryptionService(
                repInfo.Server,
                isEncryptedNeeded,
                CmConnection.Get().GetBuildPlasticServer());
        }

        /// <summary>
        /// Encryption counts as required only when the connection knows a cloud organization region
        /// for this server and that region is flagged encrypted; a server without a known region
        /// yields false.
        /// </summary>
        static bool IsEncryptedNeeded(string server)
        {
            PlasticPipe.Client.CloudOrganizationRegion cloudOrgRegion;
            return CmConnection.Get().TryGetCloudOrganizationRegion(server, out cloudOrgRegion) ?
                cloudOrgRegion.IsEncrypted : false;
        }
    }

    /// <summary>
    /// Holds one queue per repository and remembers repositories whose queue failed, so repeated
    /// lookups fail fast with the stored error.
    /// </summary>
    public class DownloadQueuesCache
    {
        /// <summary>
        /// Returns true with the cached queue if one exists; if the repository was recorded as
        /// unavailable, rethrows the stored exception object; otherwise returns false so the caller
        /// can build one. The queue check comes first, so a spec present in both dictionaries
        /// returns its queue.
        /// </summary>
        internal bool TryGetQueue(RepositorySpec repSpec, out DownloadQueue queue)
        {
            lock (mSyncLock)
            {
                if (mQueues.TryGetValue(repSpec, out queue))
                    return true;

                Exception ex;
                if (mNotAvailableQueues.TryGetValue(repSpec, out ex))
                    throw ex;

                return false;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if an equal spec is already present.
        /// </summary>
        internal void AddQueue(RepositorySpec repSpec, DownloadQueue queue)
        {
            lock (mSyncLock)
            {
                mQueues.Add(repSpec, queue);
            }
        }

        /// <summary>
        /// As with AddQueue, a second error for an equal spec throws; the stored exception is
        /// rethrown by every later TryGetQueue for that spec.
        /// </summary>
        internal void AddNotAvailableQueue(RepositorySpec repSpec, Exception error)
        {
            lock (mSyncLock)
            {
                mNotAvailableQueues.Add(repSpec, error);
            }
        }

        /// <summary>
        /// Returns a snapshot list so callers can iterate without holding the lock while other
        /// threads add queues.
        /// </summary>
        internal List<DownloadQueue> GetAvailableQueuesCopy()
        {
            lock (mSyncLock)
            {
                return new List<DownloadQueue>(mQueues.Values);
            }
        }

        /// <summary>
        /// Two specs match when names are equal case-sensitively and servers are equal ignoring
        /// case: repo on Server:8087 and repo on server:8087 share an entry, while Repo and repo do
        /// not. Hashing only the name keeps equal keys on equal hashes.
        /// </summary>
        class RepositorySpecKeyComparer : IEqualityComparer<RepositorySpec>
        {
            bool IEqualityComparer<RepositorySpec>.Equals(RepositorySpec x, RepositorySpec y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                if (!x.Name.Equals(y.Name))
                    return false;

                return x.Server.Equals(y.Server, StringComparison.OrdinalIgnoreCase);
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(RepositorySpec obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Guards both dictionaries; every member reads or writes them only inside this lock.
        /// </summary>
        object mSyncLock = new object();

        Dictionary<RepositorySpec, DownloadQueue> mQueues =
            new Dictionary<RepositorySpec, DownloadQueue>(mKeyComparer);

        Dictionary<RepositorySpec, Exception> mNotAvailableQueues =
            new Dictionary<RepositorySpec, Exception>(mKeyComparer);

        static readonly RepositorySpecKeyComparer mKeyComparer = new RepositorySpecKeyComparer();
    }
}
