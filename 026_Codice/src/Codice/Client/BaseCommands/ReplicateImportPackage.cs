/*
 * Uploads the data section of a package file to a replication transaction. SendData skips the
 * package metadata, reads the revision total written at the start of the data section, then reads
 * length-prefixed packets until the stream ends. Each packet is sent through the nested uploader,
 * and progress is reported against the total. Cancel stops the loop before the next packet is
 * read.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;
using Codice.Client.Commands;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    internal class ReplicateImportPackage
    {
        internal ReplicateImportPackage(
            RepositoryInfo repInfo,
            IReplicationHandler replHandler,
            ICmdNotifier notifier)
        {
            mNotifier = notifier;
            mRepInfo = repInfo;
            mReplHandler = replHandler;
        }

        internal void SendData(Guid trId, string packageName)
        {
            BasePackageReader reader = new BasePackageReader(packageName);
            uint uiPackMetadataSize = reader.GetPackageMetadataSize();
            reader.Close();

            FileStream stream = new FileStream(packageName, FileMode.Open, FileAccess.Read);
            // The data section starts right after the metadata, at the revision count written by
            // ReplicateCreatePackage.
            stream.Position = uiPackMetadataSize;
            PlasticBinaryReader binReader = new PlasticBinaryReader(stream);

            try
            {
                mTotalRevs = binReader.ReadInt64();

                ReplicateUploader uploader = new ReplicateUploader(mRepInfo.Id,  mReplHandler, trId);

                int iWriteBytes = 0;

                while (SerializationBase.CanRead(binReader))
                {
                    if (IsCancelled())
                    {
                        break;
                    }

                    uint uiFileNo;
                    DataPacket packet = ReplicateObjectDataStorer.ReadDataPacket(binReader, stream, out uiFileNo);

                    try
                    {
                        // The value read with each packet is summed and compared with the revision
                        // total to measure progress.
                        iWriteBytes += (int)uiFileNo;
                        uploader.Upload(packet);

                        NotifyWrite(iWriteBytes);
                    }
                    finally
                    {
                        if (packet != null)
                            packet.ReleaseBuffer();
                    }
                }

            }
            finally
            {
                binReader.Close();
                stream.Close();
            }
        }

        internal void Close()
        {

        }

        /// <summary>
        /// Holds the repository and transaction ids, so each packet in a run goes to the same
        /// transaction.
        /// </summary>
        class ReplicateUploader
        {
            internal ReplicateUploader(RepId repId, IReplicationHandler replHandler, Guid trId)
            {
                mRepId = repId;
                mReplHandler = replHandler;
                mTrId = trId;
            }

            internal void Upload(DataPacket packet)
            {
                // The packet must be switched to serializable before the replication handler can
                // send it.
                packet.EnableSerialize();

                mReplHandler.ReplicationSetObjectData(
                    mTrId,
                    mRepId,
                    packet,
                    true/*compressed*/);
            }

            RepId mRepId;
            IReplicationHandler mReplHandler;
            Guid mTrId;
        }

        void NotifyWrite(long i)
        {
            // An empty package counts as complete, which avoids dividing by zero; with a total of
            // 8 and 2 files per packet, reports read 25, 50, 75 and 100.
            long newPercent = mTotalRevs == 0 ? 100 : i * 100 / mTotalRevs;
            // Only multiples of 25 that differ from the last value are announced.
            if (mNotifier != null && (newPercent % 25) == 0 && mLastPercent != newPercent)
                mNotifier.NotifyMessage(string.Format("Revs: {0} %", newPercent));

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

        internal void Cancel()
        {
            lock (mLock)
            {
                mbIsCancelled = true;
            }
        }

        private bool IsCancelled()
        {
            lock (mLock)
            {
                return mbIsCancelled;
            }
        }

        ICmdNotifier mNotifier;
        RepositoryInfo mRepInfo;
        IReplicationHandler mReplHandler;
        long mTotalRevs = 0;
        bool mbIsCancelled = false;
        object mLock = new object();
        long mLastPercent = -1;

    }//ReplicateImportPackage
}
