/*
 * Reads revision data kept in external buckets outside the repository. The packet's bytes are
 * parsed into an ExternalDataInfo, then the bucket file for the segment is searched in each
 * location listed in externaldata.conf. If none has it, the registered OnDataNeeded callback is
 * consulted through RequestExternalDataPath, which serializes prompts and appends any location
 * that works to the config file so later lookups find it directly. Purged data, an unparsable
 * descriptor or a bucket that cannot be found all end in a CmClientException.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common.Serialization;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Download
{
    public class ExternalData
    {
        /// <summary>
        /// Callback that asks for a bucket location; while it is null, a bucket not found in the
        /// configured locations fails without asking.
        /// </summary>
        public static OnExternalDataNeeded OnDataNeeded = null;

        /// <summary>
        /// Converts the packet's raw bytes to the external descriptor and reads the segment from
        /// its bucket into data.
        /// </summary>
        internal static int ReadExternalData(
            ref PacketFileReader.FileData data,
            string outputFile,
            RequestExternalDataPath requestExternalDataPath)
        {
            ExternalDataInfo externalData = ExternalDataInfo.FromByteArray(data.Data);

            // If we are unable to transform into a external data structure it means we have an unspecified failure
            if (externalData == null)
                throw BuildUnableToRetrieveDataException(data.segment, externalData, outputFile);

            return ReadExternalData(externalData, ref data,  outputFile, requestExternalDataPath);
        }

        internal static int ReadExternalData(
            ExternalDataInfo externalData,
            ref PacketFileReader.FileData data,
            string fileSpec,
            RequestExternalDataPath requestExternalDataPath)
        {
            // If we are unable to transform into a external data structure it means we have an unspecified failure
            if (externalData == null)
                throw BuildUnableToRetrieveDataException(data.segment, externalData, fileSpec);

            string path = FindExternalData(
                data.objId,
                data.segment,
                externalData,
                fileSpec,
                requestExternalDataPath);

            if (path == null)
                throw BuildUnableToRetrieveDataException(data.segment, externalData, fileSpec);

            return ReadExternalDataBucket(path, externalData, ref data);
        }

        internal static string FindExternalData(
            long revId,
            ulong segment,
            ExternalDataInfo external,
            string fileSpec,
            RequestExternalDataPath requestExternalDataPath)
        {
            // Purged data is reported before any search, with its own error key.
            if (external.IsPurgedData)
                throw BuildPurgedDataException(revId, fileSpec);

            string path = FindBucket(external, segment);

            if (path != null)
                return path;

            if (OnDataNeeded == null)
                throw BuildUnableToRetrieveDataException(segment, external, fileSpec);

            return requestExternalDataPath.AskUserForExtenalDataPath(
                segment,
                external,
                fileSpec,
                OnDataNeeded);
        }

        internal static CmClientException BuildPurgedDataException(long revId, string file)
        {
            return new CmClientException("ERROR_ARCHIVE_CANT_RETRIEVE_PURGED_DATA",
                file, revId);
        }

        /// <summary>
        /// Tolerates a null descriptor by leaving bucket name and comment empty, which happens when
        /// the packet bytes could not be parsed.
        /// </summary>
        internal static CmClientException BuildUnableToRetrieveDataException(
            ulong segment, ExternalDataInfo external, string file)
        {
            string bucket = external != null ? external.GetFileName(segment) : string.Empty;
            string comment = external != null ? external.Comment : string.Empty;

            return new CmClientException("ERROR_ARCHIVE_CANT_RETRIEVE_DATA",
                bucket, comment, file);
        }

        static string FindBucket(ExternalDataInfo externalData, ulong segment)
        {
            foreach (string path in GetBucketLocations())
            {
                string result = FindBucket(externalData, segment, path);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Blank entries in the location list are skipped; otherwise the bucket counts as found
        /// only if the file named for this segment exists in that directory.
        /// </summary>
        static string FindBucket(ExternalDataInfo externalData, ulong segment, string path)
        {
            if (path == string.Empty)
            {
                return null;
            }
            else
            {
                string file = Path.Combine(path, externalData.GetFileName(segment));

                if (File.Exists(file))
                    return file;

                return null;
            }
        }

        /// <summary>
        /// Opens the bucket and reads the descriptor's volume into data; any exception while
        /// opening or reading is caught and 1 is returned instead, and the reader is closed in
        /// every case.
        /// </summary>
        static int ReadExternalDataBucket(
            string file, ExternalDataInfo externalData, ref PacketFileReader.FileData data)
        {
            ExternalStorageDataReader external = null;
            try
            {
                external = new ExternalStorageDataReader(file);
                return external.Read(externalData.Volume, ref data);
            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                if (external != null)
                    external.Close();
            }
        }

        static System.Collections.IList GetBucketLocations()
        {
            string file = ConfigFileLocation.GetConfigFilePath(EXTERNALDATA_FILE_NAME);

            return ExternalDataConfiguration.GetExternalDataLocations(file);
        }

        /// <summary>
        /// Appends the location as a new line to the config file; IO errors are only logged, so the
        /// download still uses the path just found.
        /// </summary>
        static void UpdateBucketCatalog(string path)
        {
            string file = ConfigFileLocation.GetConfigFilePath(EXTERNALDATA_FILE_NAME);

            TextWriter writer = null;

            try
            {
                writer = new StreamWriter(file, true);
                writer.WriteLine(path);
            }
            catch (IOException e)
            {
                mLog.ErrorFormat("Error updating the bucket catalog {0} {1}", file, e.Message);
            }
            finally 
            {
                if (writer != null)
                    writer.Close();
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("ExternalData");
        static string EXTERNALDATA_FILE_NAME = "externaldata.conf";

        /// <summary>
        /// Shared state for prompting: one instance remembers across calls which volumes the user
        /// could not supply and whether to keep asking.
        /// </summary>
        public class RequestExternalDataPath
        {
            public string AskUserForExtenalDataPath(
                ulong segment, ExternalDataInfo external, string fileSpec, OnExternalDataNeeded onDataNeeded)
            {
                // The lock serializes prompts, and the search is repeated inside it because an
                // earlier prompt may have added the location to the catalog while this thread
                // waited.
                lock (mLock)
                {
                    string path = FindBucket(external, segment);

                    if (path != null)
                        return path;

                    // No prompt once the user asked not to be asked again, or for a volume already
                    // declined with an empty answer.
                    if (!mbAskAgain || mVolumesNotFound.ContainsKey(external.Volume))
                        throw BuildUnableToRetrieveDataException(segment, external, fileSpec);

                    OnExternalDataNeededResult answer = onDataNeeded(external, fileSpec, segment);

                    mbAskAgain = answer.AskAgain;

                    if (string.IsNullOrEmpty(answer.Path))
                    {
                        mVolumesNotFound.Add(external.Volume, null);

                        throw BuildUnableToRetrieveDataException(segment, external, fileSpec);
                    }

                    // A supplied directory without this segment's bucket fails without marking the
                    // volume, so a later call may prompt again.
                    path = FindBucket(external, segment, answer.Path);

                    if (path == null)
                        throw BuildUnableToRetrieveDataException(segment, external, fileSpec);

                    // Saved only after the bucket was found there.
                    ExternalData.UpdateBucketCatalog(answer.Path);

                    return path;
                }

            }

            object mLock = new object();
            Dictionary<Guid, object> mVolumesNotFound = new Dictionary<Guid, object>();
            bool mbAskAgain = true;
        }
    }
}
