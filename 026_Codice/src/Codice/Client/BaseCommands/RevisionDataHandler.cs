/*
 * Fetches revision contents, either from a configured cache server or directly through a
 * StandardDataPacketDownloader, and records timings and downloaded sizes in StatTimer.
 * GetRevisionData fetches one segment of one revision, and GetRevisionsData fetches several small
 * files in one request. Both try the cache server first unless it is disabled, and fall back to
 * the downloader when the cache yields nothing. An exception from the cache disables the cache
 * server through ClientConfig and resets the call context. Cache handlers live in a lazily created
 * static dictionary keyed by the repository's server name.
 */
using System.Collections.Generic;

using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class RevisionDataHandler
    {
        /// <summary>
        /// Directory children come straight from the item handler, with no cache server and no
        /// timing.
        /// </summary>
        public static ChildItem[] GetDirectoryRevisionData(IItemHandler itemHandler,
            RepId repId, long revId)
        {
            return itemHandler.GetRevisionChildren(repId, revId);
        }

        internal static DataPacket GetRevisionData(
            RepositoryInfo repInfo, long revId, ulong segment,
            StandardDataPacketDownloader packetDownloader)
        {
            int startTime = System.Environment.TickCount;

            DataPacket packet = GetFileData(repInfo, revId, segment, packetDownloader);

            // The timer is updated before the null check, so fetches that return nothing still add
            // their elapsed time.
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerGetObjectData, startTime);

            if (packet == null)
                return null;

            // The size is counted only for a non-null packet, and GetSize is cast to int before
            // being added.
            StatTimer.AddAmount(
                StatTimer.KnownAmounts.DownloadedDataSize,
                (int)packet.GetSize());

            return packet;
        }

        internal static DataPacket GetRevisionsData(
            RepositoryInfo repInfo, long[] revIds,
            StandardDataPacketDownloader packetDownloader)
        {
            int startTime = StatTimer.GetTime();

            DataPacket packet = GetFilesData(repInfo, revIds, packetDownloader);

            // Unlike GetRevisionData, no downloaded size is recorded for the batch.
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerGetObjectsData, startTime);

            return packet;
        }

        static DataPacket GetFileData(
            RepositoryInfo repInfo, long revId, ulong segment,
            StandardDataPacketDownloader packetDownloader)
        {
            // With the cache disabled, the single segment is fetched directly and the cache
            // dictionary is never created.
            if (ClientConfig.Get().IsCacheServerDisabled())
                return packetDownloader.GetSegmentData(revId, segment);

            string cacheServer = ClientConfig.Get().GetCacheServer();

            // The single revision is wrapped in one-element arrays so it goes through the same
            // batch cache request as GetFilesData.
            long[] revIds = new long[] { revId };
            ulong[] segments = new ulong[] { segment };

            DataPacket result;

            if (TryGetFilesDataFromCachedServer(
                repInfo, revIds, segments, cacheServer, packetDownloader, out result))
            {
                // Packets from the cache server get the downloader's decryptor attached before
                // being returned.
                result.SetCryptoInfo(packetDownloader.GetDecryptor(), null);
                return result;
            }

            return packetDownloader.GetSegmentData(revId, segment);
        }

        static DataPacket GetFilesData(
            RepositoryInfo repInfo, long[] revIds,
            StandardDataPacketDownloader packetDownloader)
        {
            if (ClientConfig.Get().IsCacheServerDisabled())
                return packetDownloader.GetSmallFilesData(revIds);

            string cacheServer = ClientConfig.Get().GetCacheServer();

            // One segment value of 0 is built per revision id, e.g. three ids give {0, 0, 0},
            // keeping the arrays index-aligned with revIds.
            ulong[] segments = ArrayBuilder.BuildArray<ulong>(
                revIds.Length, 0);

            DataPacket result;

            if (TryGetFilesDataFromCachedServer(
                repInfo, revIds, segments, cacheServer, packetDownloader, out result))
            {
                result.SetCryptoInfo(packetDownloader.GetDecryptor(), null);
                return result;
            }

            return packetDownloader.GetSmallFilesData(revIds);
        }

        /// <summary>
        /// Returns true only with a non-null packet from the cache server. An empty cache server
        /// name, a null packet, or an exception returns false with packet null, so callers fall
        /// back to the downloader. Only the exception case also disables the cache server.
        /// </summary>
        static bool TryGetFilesDataFromCachedServer(
            RepositoryInfo repInfo,
            long[] revIds,
            ulong[] segments,
            string cacheServer,
            StandardDataPacketDownloader packetDownloader,
            out DataPacket packet)
        {
            if (string.IsNullOrEmpty(cacheServer))
            {
                packet = null;
                return false;
            }

            InitializeCacheDictionary(cacheServer);

            // The clone's Server value picks which cached handler is used, and the clone is what
            // is sent in the request.
            RepositoryInfo repOri = repInfo.CreateExplicitClone();

            try
            {
                ICacheHandler cacheHandler = mCacheDictionary.GetCacheServer(repOri.Server);

                // One enData entry per revision id, matching revIds and segments index by index.
                EnumDataType[] dataTypes = ArrayBuilder.BuildArray<EnumDataType>(
                    revIds.Length, EnumDataType.enData);

                packet = cacheHandler.GetObjectsData(
                    repOri, new LongArray(revIds), dataTypes,
                    new ULongArray(segments));

                if (packet != null)
                    return true;

                // A null packet is treated as the cache being unavailable for this request, not as
                // an error, and the cache server stays enabled.
                mLog.DebugFormat(
                    "The Proxy Server didn't return a valid DataPacket. " +
                    "Check your license type. You need an Enterprise Edition to use a Proxy Server.");

                return false;
            }
            catch (System.Exception ex)
            {
                mLog.WarnFormat("There was an error accessing the cache server {0}. {1}",
                    cacheServer, ex.Message);
                mLog.WarnFormat("Disabling cache server {0}.", cacheServer);
                // After the first exception, the cache server is disabled in the client
                // configuration, and the call context is reset to the default user.
                ClientConfig.Get().DisableCacheServer();
                CmConnection.Get().InitCallContextWithDefaultUser();
            }

            packet = null;
            return false;
        }

        /// <summary>
        /// The dictionary is created once, under mCacheHandlerLock. Later calls return early even
        /// with a different cacheServer, so the first cache server name seen is the one used for
        /// every later request.
        /// </summary>
        static void InitializeCacheDictionary(string cacheServer)
        {
            lock (mCacheHandlerLock)
            {
                if (mCacheDictionary != null)
                    return;

                mCacheDictionary = new CacheDictionary(cacheServer);
            }
        }

        /// <summary>
        /// Maps each server name to the ICacheHandler that reaches it through the one cache server,
        /// creating each handler on first use.
        /// </summary>
        class CacheDictionary
        {
            internal CacheDictionary(string cacheServer)
            {
                mCacheServer = cacheServer;
                mCache = new Dictionary<string, ICacheHandler>();
            }

            internal ICacheHandler GetCacheServer(string authServer)
            {
                ICacheHandler result;

                // The lookup and the insert run under one lock, so concurrent callers for the same
                // server share one handler and only one is created.
                lock (mLock)
                {
                    if (mCache.TryGetValue(authServer, out result))
                        return result;

                    result = CmConnection.Get().GetCacheHandler(mCacheServer, authServer);

                    mCache[authServer] = result;

                    return result;
                }
            }

            internal object mLock = new object();

            string mCacheServer;
            Dictionary<string, ICacheHandler> mCache;
        }
        
        /// <summary>
        /// A single logger shared by every call in this class.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("RevisionDataHandler");

        /// <summary>
        /// Stays null until the first cache request with a non-empty cache server name, and is
        /// never reset afterwards.
        /// </summary>
        static CacheDictionary mCacheDictionary;
        static object mCacheHandlerLock = new object();
    }
}
