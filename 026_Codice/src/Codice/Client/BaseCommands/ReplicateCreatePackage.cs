/*
 * Builds the data part of a replication package file by fetching file contents from the server and
 * appending them to the end of an existing package. DownloadData reads the revision list from the
 * package, writes the count of non-directory revisions, then groups revisions into size-limited
 * batches. Each batch is fetched and written as data packets through ThreadDownloadAndWrite. A
 * shared lock guards the written count, progress and cancel flag, and a separate lock serialises
 * writes to the shared writer. An event is signalled when every counted revision is written or an
 * error occurs, releasing DownloadData's final wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    internal class ReplicateCreatePackage
    {
        internal ReplicateCreatePackage(
            RepositoryInfo repInfo,
            ICmdNotifier notifier)
        {
            mNotifier = notifier;
            mRepInfo = repInfo;
        }

        /// <summary>
        /// Delegates to PackageIO, passing null as its last argument, and uses none of the state
        /// that DownloadData sets up.
        /// </summary>
        internal void DownloadRemotePackage(
            Guid trId,
            IReplicationHandler repHandler,
            string packageName)
        {
            PackageIO.DownloadRemotePackage(trId, repHandler, packageName, null);
        }

        internal void DownloadData(string packageName)
        {
            // The caller's call context is kept so ThreadDownloadAndWrite can reinstall it before
            // it talks to the server.
            mContext = CmCallContext.Current.Get();

            mWaitDataWrite.Reset();

            // The revision list is read and the reader closed before the same file is reopened for
            // writing.
            BasePackageReader reader = new BasePackageReader(packageName);
            IList revInfos = reader.GetRevisions();
            reader.Close();

            // The stream is positioned at the end, so the data section is appended after the
            // content already in the package.
            FileStream stream = new FileStream(packageName, FileMode.Open, FileAccess.ReadWrite);
            stream.Seek(0, SeekOrigin.End);
            mWriter = new PlasticBinaryWriter(stream);

            try
            {

                mItemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);

                List<RevisionInfo> revs = null;
                long currentSize = 0;
                mTotalRevs = GetRevisionCount(revInfos);

                // This count is the header that ReplicateImportPackage reads back as its total
                // before reading packets.
                mWriter.WriteInt64(mTotalRevs);

                foreach (RevisionInfo revInfo in revInfos)
                {
                    if (IsCancelled())
                    {
                        return;
                    }

                    if (revInfo.Type == EnumRevisionType.enDirectory)
                    {
                        continue;
                    }

                    // A batch is flushed when the next revision would push it past the limit; with
                    // a limit of 100 and sizes 60 then 50, the first batch holds only the 60 and
                    // the 50 starts a new one.
                    if (currentSize + revInfo.Size > BaseServices.MAX_FRAGMET_SIZE)
                    {
                        if (revs != null)
                        {
                            List<RevisionInfo> sendRevs = revs;
                            ThreadDownloadAndWrite(sendRevs);
                            revs = null;
                            currentSize = 0;
                        }
                    }

                    // A revision larger than the limit still gets a batch of its own, which then
                    // goes through the chunked single-revision path.
                    if (revs == null)
                        revs = new List<RevisionInfo>();

                    currentSize += revInfo.Size;
                    revs.Add(revInfo);
                }

                if (revs != null)
                    ThreadDownloadAndWrite(revs);

                // When nothing is counted, no batch ever sets the event, so waiting would block
                // forever.
                if (mTotalRevs > 0)
                    mWaitDataWrite.WaitOne();
            }
            finally
            {
                mWaitDataWrite.Close();
                mWaitDataWrite = null;

                stream.Close();

                // A cancelled run removes the whole package file, including its original content.
                if (IsCancelled())
                {
                    File.Delete(packageName);
                }
            }
        }

        /// <summary>
        /// Skips directories exactly as the batching loop does, so the completion check can reach
        /// equality.
        /// </summary>
        static long GetRevisionCount(IList revInfos)
        {
            long count = 0;
            foreach (RevisionInfo revInfo in revInfos)
            {
                if (revInfo.Type == EnumRevisionType.enDirectory)
                    continue;
                count += 1;
            }

            return count;
        }

        void ThreadDownloadAndWrite(object param)
        {
            CmCallContext.Current.Set(mContext);

            try
            {
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "Download and write " + Thread.CurrentThread.GetHashCode();
                }

                List<RevisionInfo> revs = (List<RevisionInfo>)param;

                // A batch of one revision is fetched chunk by chunk; larger batches are fetched in
                // one request.
                if (revs.Count > 1)
                    DownloadMultipleRevisions(revs);
                else
                    DownloadSingleRevision(revs[0]);

                bool bAllDone;
                lock (mLock)
                {
                    // The event is set only once the written count reaches the total from
                    // GetRevisionCount.
                    bAllDone = (mRevsWritten == mTotalRevs);
                }

                if (bAllDone)
                    mWaitDataWrite.Set();
            }
            catch (Exception ex)
            {
                // Setting the event before rethrowing releases the wait in DownloadData so its
                // cleanup can run.
                mNotifier.NotifyError("Error: " + Localization.GetCorrectExceptionMessage(ex.Message));

                mWaitDataWrite.Set();
                throw ex;
            }
        }

        /// <summary>
        /// Requests the data of every revision in the batch at once, each starting at chunk index
        /// 0.
        /// </summary>
        void DownloadMultipleRevisions(List<RevisionInfo> revs)
        {
            long[] ids = new long[revs.Count];
            EnumDataType[] datatypes = new EnumDataType[revs.Count];
            ulong[] packages = new ulong[revs.Count];

            for (int i = 0; i < revs.Count; i++)
            {
                ids[i] = revs[i].Id;
                datatypes[i] = EnumDataType.enData;
                packages[i] = 0;
            }

            DataPacket packet = mItemHandler.GetObjectsData(
                mRepInfo.Id, new LongArray(ids), datatypes, new ULongArray(packages));

            try
            {
                if (!CheckContainsData(revs, packet))
                {
                    Cancel();

                    throw new CmException("ERROR_PACKAGE_FROM_NODATA_REPO");
                }

                WriteObjectData(packet);
                // One packet holds the whole batch, so progress moves forward once per revision in
                // it.
                for (int i = 0; i < revs.Count; i++)
                    UpdateSaveDataStatus();
            }
            finally
            {
                if (packet != null)
                    packet.ReleaseBuffer();
            }
        }

        void DownloadSingleRevision(RevisionInfo revInfo)
        {
            DataPacket packet;
            ulong package = 0;
            bool bIsLast = false;
            do
            {
                packet = mItemHandler.GetObjectData(
                    mRepInfo.Id, revInfo.Id, EnumDataType.enData, package);

                try
                {
                    if (!CheckContainsData(new List<RevisionInfo>(new RevisionInfo[] { revInfo }), packet))
                    {
                        Cancel();

                        throw new CmException("ERROR_PACKAGE_FROM_NODATA_REPO");
                    }

                    WriteObjectData(packet);
                    package++;
                    // Chunk indexes count up from 0 until the packet reports that it is the last
                    // part of the object.
                    bIsLast = packet == null || packet.GetReader().BigPacketIsLast();
                }
                finally
                {
                    if (packet != null)
                        packet.ReleaseBuffer();
                }
            }
            while (!bIsLast);

            UpdateSaveDataStatus();
        }

        /// <summary>
        /// Returns true when the packet describes as many files as there are revisions; otherwise
        /// every revision with a non-zero size must appear by id among the packet's file entries.
        /// </summary>
        static bool CheckContainsData(List<RevisionInfo> revs, DataPacket packet)
        {
            PacketFileReader reader = packet.GetReader();

            PacketFileReader.FileData[] filesData = reader.ReadFileMetadatas();
            if (revs.Count == filesData.Length)
                return true;

            Dictionary<long, object> dict = new Dictionary<long, object>();
            foreach (PacketFileReader.FileData fileData in filesData)
                dict[fileData.objId] = null;

            foreach (RevisionInfo rev in revs)
            {
                if (rev.Size == 0 || dict.ContainsKey(rev.Id))
                    continue;

                return false;
            }

            return true;
        }

        void UpdateSaveDataStatus()
        {
            long newPercent = 0;
            lock (mLock)
            {
                mRevsWritten++;
                // With 70 revisions in total, the seventh write gives 7 * 100 / 70 = 10, which is
                // reported; the eighth gives 11, which is not.
                newPercent = (int)(mRevsWritten * 100 / mTotalRevs);
            }

            // Reports only multiples of ten that differ from the last recorded percent.
            if (mNotifier != null && (newPercent % 10) == 0 && mLastPercent != newPercent)
            {
                mNotifier.NotifyMessage("");
                mNotifier.NotifyMessage(string.Format("Revs: {0} %", newPercent));
            }

            lock (mLock)
            {
                mLastPercent = newPercent;
            }
        }

        internal long GetProgress()
        {
            lock (mLock)
            {
                return mLastPercent;
            }
        }

        void WriteObjectData(DataPacket packet)
        {
            // Batches share one writer, so each packet's size prefix and bytes must be written
            // together.
            lock (mWriteLock)
            {
                ReplicateObjectDataStorer.WriteDataPacket(
                    mWriter,
                    packet);
            }
        }

        internal void Cancel()
        {
            lock (mLock)
            {
                // The flag is checked between revisions in DownloadData; a single revision found
                // without data also sets it.
                mbIsCancelled = true;
            }
        }

        bool IsCancelled()
        {
            lock (mLock)
            {
                return mbIsCancelled;
            }
        }

        IItemHandler mItemHandler;
        ICmdNotifier mNotifier;
        RepositoryInfo mRepInfo;
        CmCallContext mContext;
        PlasticBinaryWriter mWriter;
        long mTotalRevs = 0;
        long mRevsWritten = 0;
        bool mbIsCancelled = false;
        /// <summary>
        /// Starts at -1, so a first computed value of 0 still counts as a change.
        /// </summary>
        long mLastPercent = -1;

        AutoResetEvent mWaitDataWrite = new AutoResetEvent(false);
        object mLock = new object();
        object mWriteLock = new object();
    }
}
