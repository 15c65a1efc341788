/*
 * Keeps one repository's object-id-to-Guid map in memory and in a binary file named after the
 * repository Guid. The file is an append-only sequence of records, each an Int64 id followed by a
 * serialized Guid. Before reading or writing, the instance compares mDataStamp with a fresh
 * FileStamp of the file and reloads the whole file when they differ, which picks up entries other
 * processes have appended. Writers open the file exclusively, with retries. A file that fails to
 * parse is deleted and started again. An instance-level lock serializes threads within the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore.Guids
{
    public class RepositoryGuidsCache
    {
        internal RepositoryGuidsCache(
            RepositoryInfo repInfo,
            string cachesFolder)
        {
            mRepInfo = repInfo;
            mCacheFile = GetCacheFilePath(repInfo, cachesFolder);
        }

        public static string GetCacheFilePath(
            RepositoryInfo repInfo,
            string cachesFolder)
        {
            return Path.Combine(cachesFolder, repInfo.GUID.ToString());
        }

        internal void FillCachedGuids(
            IList<long> objIds,
            IList<Guid> objGuids,
            List<long> notCachedObjs)
        {
            lock (mSyncLock)
            {
                TryUpdateCacheForReading();

                for (int i = 0; i < objIds.Count; i++)
                {
                    long objId = objIds[i];
                    Guid objGuid;
                    if (mObjIdGuidCache.TryGetValue(objId, out objGuid))
                    {
                        objGuids[i] = objGuid;
                        continue;
                    }

                    // Guid.Empty marks a slot still to be filled, and notCachedObjs records ids in
                    // the same order as those slots.
                    objGuids[i] = Guid.Empty;
                    notCachedObjs.Add(objId);
                }
            }
        }

        internal bool TryGetGuid(long objId, out Guid objGuid)
        {
            lock (mSyncLock)
            {
                TryUpdateCacheForReading();
                return mObjIdGuidCache.TryGetValue(objId, out objGuid);
            }
        }

        internal void CacheGuid(long objId, Guid objGuid)
        {
            lock (mSyncLock)
            {
                // A null writer means the file could not be opened. The new Guids are then still
                // kept in memory, but they are not persisted.
                PlasticBinaryWriter writer = TryGetUpToDateWriter();

                try
                {
                    CacheGuid(objId, objGuid, writer);
                }
                finally
                {
                    EndWritting(writer);
                }
            }
        }

        internal void CacheGuids(IList<long> objIds, IList<Guid> objGuids)
        {
            lock (mSyncLock)
            {
                PlasticBinaryWriter writer = TryGetUpToDateWriter();

                try
                {
                    for (int i = 0; i < objIds.Count; i++)
                        CacheGuid(objIds[i], objGuids[i], writer);
                }
                finally
                {
                    EndWritting(writer);
                }
            }
        }

        /// <summary>
        /// Empty Guids and ids already present are skipped, so neither the map nor the file gains
        /// empty or duplicate entries from this path.
        /// </summary>
        void CacheGuid(long objId, Guid objGuid, PlasticBinaryWriter writer)
        {
            if (objGuid == Guid.Empty)
                return;

            if (mObjIdGuidCache.ContainsKey(objId))
                return;

            mObjIdGuidCache[objId] = objGuid;

            if (writer == null)
                return;

            writer.WriteInt64(objId);
            SerializedObjectManager.SerializeGUID(objGuid, writer);
        }

        void EndWritting(PlasticBinaryWriter writer)
        {
            if (writer == null)
                return;

            writer.CloseFile();
            // Refreshing the stamp after closing records the file's state as written by this
            // instance, so the next check does not treat this instance's own append as an outside
            // change.
            mDataStamp = new FileStamp(mCacheFile);
        }

        PlasticBinaryWriter TryGetUpToDateWriter()
        {
            Stream stream = null;
            try
            {
                // FileShare.None makes writers in other processes wait and retry, so appends from
                // different processes do not interleave.
                stream = GetStream(FileAccess.ReadWrite, FileShare.None, WRITER_MAX_RETRIES);
                
                if (IsUpToDate())
                {
                    // When nothing changed since the last load or write, new records are appended
                    // at the end of the file.
                    stream.Position = stream.Length;
                    return new PlasticBinaryWriter(stream);
                }

                PlasticBinaryReader reader = new PlasticBinaryReader(stream);
                try
                {
                    // After a full load the stream position is already at the end, so the writer
                    // created below appends.
                    LoadCacheData(reader, stream);
                }
                catch(Exception ex)
                {
                    mLog.ErrorFormat("The guid resolver data of the repository '{0}@{1}' is corrupted. Error: {2}.",
                        mRepInfo.Name, mRepInfo.Server, ex.Message);

                    // On corruption the file is deleted and reopened. OpenOrCreate then creates an
                    // empty file, and the in-memory map keeps whatever it held before the failed
                    // load.
                    TryDeleteFile();
                    stream.Close();

                    stream = GetStream(FileAccess.ReadWrite, FileShare.None, WRITER_MAX_RETRIES);
                }
                return new PlasticBinaryWriter(stream);
            }
            catch(Exception ex)
            {
                mLog.WarnFormat(
                    "The guid resolver data of the repository '{0}@{1}' cannot be updated. Error: {2}",
                    mRepInfo.Name, mRepInfo.Server, ex.Message);

                if (stream != null) stream.Close();

                return null;
            }
        }

        void TryDeleteFile()
        {
            try
            {
                File.Delete(mCacheFile);
            }
            catch(Exception ex)
            {
                mLog.WarnFormat(
                    "The guid resolver data of the repository '{0}@{1}' cannot be deleted. Error: {2}",
                    mRepInfo.Name, mRepInfo.Server, ex.Message);
            }
        }

        void TryUpdateCacheForReading()
        {
            try
            {
                if (IsUpToDate())
                    return;

                // Shared read access lets several readers load concurrently, while a writer
                // holding FileShare.None makes this open fail and retry.
                using (Stream stream = GetStream(
                    FileAccess.Read, FileShare.Read, READER_MAX_RETRIES))
                {
                    PlasticBinaryReader reader = new PlasticBinaryReader(stream);
                    try
                    {
                        LoadCacheData(reader, stream);
                    }
                    catch(Exception ex)
                    {
                        mLog.ErrorFormat("The guid resolver data of the repository '{0}@{1}' is corrupted. Error: {2}.",
                            mRepInfo.Name, mRepInfo.Server, ex.Message);

                        // The stream is still open here; the FileShare.Delete that GetStream adds
                        // to every open is what allows the file to be deleted.
                        TryDeleteFile();
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "The guid resolver data of the repository '{0}@{1}' cannot be acceded. Error: {2}",
                    mRepInfo.Name, mRepInfo.Server, ex.Message);
            }
        }

        /// <summary>
        /// Tries up to maxRetries opens, sleeping RETRY_WAIT ms between attempts, and rethrows the
        /// last failure. For example, a writer makes 10 attempts with up to 9 waits of 20 ms, and a
        /// reader makes 3 attempts with up to 2 waits.
        /// </summary>
        Stream GetStream(FileAccess access, FileShare share, int maxRetries)
        {
            for(int retryCount = 1; retryCount <= maxRetries; retryCount++)
            {
                try
                {
                    return new FileStream(mCacheFile, FileMode.OpenOrCreate,
                        access, share | FileShare.Delete);
                }
                catch(Exception ex)
                {
                    if (retryCount == maxRetries)
                        throw;

                    mLog.DebugFormat(
                        "The guid resolver data of the repository '{0}@{1}' cannot be acceded (retry:{2}). Error:{3}",
                        mRepInfo.Name, mRepInfo.Server, retryCount, ex.Message);

                    Thread.Sleep(RETRY_WAIT);
                }
            }

            // This line is reached only when maxRetries is below 1.
            return null;
        }

        bool IsUpToDate()
        {
            return mDataStamp.Equals(new FileStamp(mCacheFile));
        }

        void LoadCacheData(
            PlasticBinaryReader reader,
            Stream st)
        {
            Dictionary<long, Guid> objIdGuidCache =
                new Dictionary<long, Guid>();

            // If an id appears more than once in the file, the later record wins.
            while (st.Position < st.Length)
                objIdGuidCache[reader.ReadInt64()] =
                    SerializedObjectManager.DeserializeGUID(reader);

            // The map is built separately and swapped in only after the whole file has been read,
            // so a read that fails partway leaves the previous data intact.
            mObjIdGuidCache = objIdGuidCache;
        }

        const int RETRY_WAIT = 20;
        const int READER_MAX_RETRIES = 3;
        const int WRITER_MAX_RETRIES = 10;

        string mCacheFile;
        RepositoryInfo mRepInfo;
        /// <summary>
        /// Starts as a default stamp, so the first check compares it against the actual file and
        /// triggers the initial load.
        /// </summary>
        FileStamp mDataStamp = new FileStamp();

        object mSyncLock = new object();
        Dictionary<long, Guid> mObjIdGuidCache =
            new Dictionary<long, Guid>();

        ILog mLog = LogManager.GetLogger("GuidResolver");
    }
}
