/*
 * Moves a replication package file between local disk and a remote replication handler in 512 KB
 * chunks, reporting progress through optional callbacks. Downloads pull chunks by offset until the
 * remote returns null, and uploads read the local file and push each chunk at its offset. Both
 * directions go through helper classes that try the 64-bit-offset remote method on their first
 * call. When the remote reports that method as unsupported, they fall back to the 32-bit one and
 * remember that choice for later calls on the same helper.
 */
using System;
using System.IO;

using Codice.CM.Common.Replication;
using Codice.LogWrapper;

namespace Codice.CM.Common.Serialization.Replication
{
    public class PackageIO
    {
        public delegate void DownloadPackageProgressDelegate(
            long downloadedBytes, long totalBytes);
        public delegate void UploadPackageProgressDelegate(
            long uploadedBytes, long totalBytes);

        /// <summary>
        /// FileMode.Create replaces any existing file. The loop ends only when the remote returns
        /// null, so the total from TryToGetTotal serves just for progress and may be -1.
        /// </summary>
        public static string DownloadRemotePackage(
            Guid trId,
            Codice.CM.Interfaces.IReplicationHandler repHandler,
            string fileName,
            DownloadPackageProgressDelegate progressDelegate)
        {
            FileStream package = null;
            try
            {
                package = new FileStream(fileName, FileMode.Create);

                long totalDownloadedLength = 0;
                int packageSize = 512 * 1024; //512 K
                PackageFileDownloader packageDownloader =
                    new PackageFileDownloader(repHandler);

                // This probe is also the downloader's first remote call, so it settles which
                // remote method the later chunks use.
                long totalLength = TryToGetTotal(trId, packageDownloader);

                byte[] bytes;
                while ((bytes = packageDownloader.GetPackage(
                    trId, totalDownloadedLength, packageSize)) != null)
                {
                    package.Write(bytes, 0, bytes.Length);
                    totalDownloadedLength += bytes.Length;

                    if (progressDelegate != null)
                        progressDelegate(totalDownloadedLength, totalLength);
                }

                mLog.DebugFormat(
                    "Downloaded replication package with {0} bytes in {1}",
                    totalDownloadedLength, fileName);
                return fileName;
            }
            finally
            {
                if (package != null)
                    package.Close();
            }
        }

        /// <summary>
        /// Remotes that support it answer a request for offset 0 and size 1 with the 8-byte Int64
        /// total; any other length means the total is unknown and -1 is returned.
        /// </summary>
        static long TryToGetTotal(
            Guid trId, PackageFileDownloader packageDownloader)
        {
            byte[] bytes = packageDownloader.GetPackage(trId, 0, 1);

            if (bytes.Length != 8)
            {
                //if the method doesn't support the parameters
                //0 and 1 (offset 0 and size 1), it doesn't return
                //the total expected.
                return -1;
            }

            using (MemoryStream memStream = new MemoryStream(bytes))
            {
                PlasticBinaryReader reader = new PlasticBinaryReader(memStream);
                return reader.ReadInt64();
            }
        }

        /// <summary>
        /// A fileSize of -1 means the whole file, and a value larger than the file throws
        /// REPLICATION_DATA_CORRUPTED. A smaller value uploads only that prefix of the file.
        /// </summary>
        public static void UploadRemotePackage(
            Guid trId,
            Codice.CM.Interfaces.IReplicationHandler repHandler,
            string packageFile,
            long fileSize,
            bool bDeleteAfterUpload,
            UploadPackageProgressDelegate progressDelegate)
        {
            FileStream package = null;

            try
            {
                package = new FileStream(packageFile, FileMode.Open, FileAccess.Read);

                if (fileSize==-1)
                    fileSize = package.Length;

                if (fileSize>package.Length)
                    throw new CmException("REPLICATION_DATA_CORRUPTED", "Metadata cannot be bigger than data");

                mLog.DebugFormat(
                    "Going to upload replication package with {0} bytes from {1}",
                    fileSize, packageFile);

                long totalUploadedLength = 0;
                const int kPacketSize = 512 * 1024; //512 K
                // Example: a fileSize of 1,200,000 is sent as chunks of 524,288, 524,288 and
                // 151,424 bytes; a fileSize of 0 sends nothing.
                int packetSize = (int) (fileSize > kPacketSize ? kPacketSize : fileSize);
                byte[] bytes = new byte[packetSize];

                PackageFileUploader packageUploader =
                    new PackageFileUploader(repHandler);

                while (packetSize > 0)
                {
                    int readed = package.Read(bytes, 0, packetSize);
                    if (readed == 0)
                    {
                        throw new CmException("REPLICATION_DATA_EOF");
                    }

                    // The whole array is sent, so the buffer is reallocated below to the exact
                    // length of the last chunk.
                    packageUploader.SendPackage(
                        trId, totalUploadedLength, bytes);

                    totalUploadedLength += bytes.Length;

                    long left = fileSize - totalUploadedLength;

                    packetSize = left > kPacketSize ? kPacketSize : (int) left;
                    if (packetSize > 0 && bytes.Length != packetSize)
                    {
                        bytes = new byte[packetSize];
                    }

                    if (progressDelegate != null)
                        progressDelegate(totalUploadedLength, fileSize);
                }
            }
            finally
            {
                // Runs on failure too: the file is closed, progress is reported as complete, and
                // the package is deleted if that was asked for.
                if (package != null)
                    package.Close();

                if (progressDelegate != null)
                    progressDelegate(fileSize, fileSize);

                // A failed delete is only logged, so it never replaces the upload's own result or
                // exception.
                try
                {
                    //delete merge metadata once uploaded
                    if (bDeleteAfterUpload && File.Exists(packageFile))
                        File.Delete(packageFile);
                }
                catch
                {
                    mLog.WarnFormat("Error deleting the merge metadata {0} package after uploading", packageFile);
                }
            }
        }
        /// <summary>
        /// Recognizes an unsupported remote method only by the fixed text at the start and end of
        /// the exception message.
        /// </summary>
        static class MethodSupportedCheck
        {
            internal static bool IsNotSupportedMethodError(Exception ex)
            {
                return ex.Message.StartsWith("The method ") &&
                    ex.Message.EndsWith(" is not supported.");
            }
        }
        /// <summary>
        /// The chosen remote method is kept per instance, so a new downloader probes again.
        /// </summary>
        private class PackageFileDownloader
        {
            internal PackageFileDownloader(
                Codice.CM.Interfaces.IReplicationHandler replicationHandler)
            {
                mReplicationHandler = replicationHandler;
            }

            internal byte[] GetPackage(
                Guid trId, long offset, int size)
            {
                switch (mRemoteMethodType)
                {
                    case RemoteMethodType.Int32Offset:
                        return mReplicationHandler.GetPackage(
                            trId, (int)offset, size);

                    case RemoteMethodType.Int64Offset:
                        return mReplicationHandler.GetBigPackage(
                            trId, offset, size);

                    case RemoteMethodType.Unknown:
                        // The call context is captured before the first attempt and restored
                        // before the retry, so the fallback call runs with the same context as the
                        // failed one.
                        CmCallContext callContext =
                            CmCallContext.Current.Clone();
                        try
                        {
                            byte[] ret = mReplicationHandler.GetBigPackage(
                                trId, offset, size);
                            mRemoteMethodType = RemoteMethodType.Int64Offset;
                            return ret;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure propagates and leaves the type Unknown, so the
                            // next call probes again.
                            if (!MethodSupportedCheck.IsNotSupportedMethodError(ex))
                                throw;

                            mRemoteMethodType = RemoteMethodType.Int32Offset;
                            CmCallContext.Current.Set(callContext);
                            return mReplicationHandler.GetPackage(
                                trId, (int)offset, size);
                        }
                }

                throw new NotImplementedException("GetPackage unknown method type");
            }

            Codice.CM.Interfaces.IReplicationHandler mReplicationHandler;
            RemoteMethodType mRemoteMethodType = RemoteMethodType.Unknown;
        }

        /// <summary>
        /// Uses the same probe-and-fallback scheme as the downloader, here for sending chunks.
        /// </summary>
        private class PackageFileUploader
        {
            internal PackageFileUploader(
                Codice.CM.Interfaces.IReplicationHandler replicationHandler)
            {
                mReplicationHandler = replicationHandler;
            }

            internal void SendPackage(
                Guid trId, long offset, byte[] data)
            {
                switch (mRemoteMethodType)
                {
                    case RemoteMethodType.Int32Offset:
                        mReplicationHandler.SendPackage(
                            trId, (int)offset, data);
                        break;

                    case RemoteMethodType.Int64Offset:
                        mReplicationHandler.SendBigPackage(
                            trId, offset, data);
                        break;

                    case RemoteMethodType.Unknown:
                        CmCallContext callContext =
                            CmCallContext.Current.Clone();
                        try
                        {
                            mReplicationHandler.SendBigPackage(
                                trId, offset, data);
                            // Recorded only after the 64-bit send has succeeded.
                            mRemoteMethodType = RemoteMethodType.Int64Offset;
                        }
                        catch (Exception ex)
                        {
                            if (!MethodSupportedCheck.IsNotSupportedMethodError(ex))
                                throw;

                            mRemoteMethodType = RemoteMethodType.Int32Offset;
                            CmCallContext.Current.Set(callContext);
                            mReplicationHandler.SendPackage(
                                trId, (int)offset, data);
                        }
                        break;

                    default:
                        throw new NotImplementedException("GetPackage unknown method type");
                }
            }

            Codice.CM.Interfaces.IReplicationHandler mReplicationHandler;
            RemoteMethodType mRemoteMethodType = RemoteMethodType.Unknown;

        }

        /// <summary>
        /// Unknown is each helper's starting state until a remote call settles it.
        /// </summary>
        enum RemoteMethodType
        {
            Int32Offset,
            Int64Offset,
            Unknown
        }

        static readonly ILog mLog = LogManager.GetLogger("PackageIO");
    }
}
