/*
 * Stores and reads metadata for revision data kept outside the database, writes and reads framed
 * data blocks in external files, and loads the list of external locations. An ExternalDataInfo is
 * serialized as three length-prefixed Unicode strings in a fixed order: the volume GUID text, the
 * comment and the file name. FromByteArray reads them back in that same order.
 * ExternalStorageDataWriter puts the volume GUID string in front of each data block, and
 * ExternalStorageDataReader reads that string before the data, so both sides must keep the same
 * layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.LogWrapper;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// ExternalDataInfo class handles the information about data stored externally  (out of the proper database).
    /// </summary>
    public class ExternalDataInfo
    {
        /// <summary>
        /// Fixed GUID that marks data as purged; IsPurgedData and IsPurgedExternalData compare a
        /// stored volume against it.
        /// </summary>
        public static readonly Guid PURGE_VOLUME = new Guid("51F7A443-57D2-4D7B-8A32-2E60CEBE3719");
        public Guid Volume;
        public string Comment;
        string mFileName;

        public bool IsPurgedData
        {
            get { return Volume == PURGE_VOLUME; }
        }

        public static ExternalDataInfo FromByteArray(byte[] extData)
        {
            MemoryStream ms = new MemoryStream(extData);
            BinaryReader br = new BinaryReader(ms, Encoding.Unicode);
            try
            {
                ExternalDataInfo externalInfo = new ExternalDataInfo();
                // The volume is stored as GUID text, so it is parsed here; the fields must be read
                // in the same order that ToByteArray writes them.
                string volumeString = br.ReadString();
                externalInfo.Volume = new Guid(volumeString);
                externalInfo.Comment = br.ReadString();
                externalInfo.mFileName = br.ReadString();

                return externalInfo;
            }
            catch (IOException e)
            {
                // An IOException while reading the block is logged and yields null, so callers
                // must handle a null result.
                mLog.ErrorFormat("Error reading external data info block {0}", e.Message);
                return null;
            }
            finally
            {
                br.Close();
                ms.Close();
            }
        }

        /// <summary>
        /// Reads only the first string within the first dataSize bytes, so the rest of the block is
        /// never parsed; any failure, including a malformed GUID, is logged and reported as not
        /// purged.
        /// </summary>
        public static bool IsPurgedExternalData(byte[] data, int dataSize)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data, 0, dataSize, false))
                {
                    using (BinaryReader br = new BinaryReader(ms, Encoding.Unicode))
                    {
                        string volumeString = br.ReadString();
                        return new Guid(volumeString) == PURGE_VOLUME;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Error reading external data info block {0}", e.Message);
                return false;
            }
        }

        public static ExternalDataInfo Create(
            Guid volume, string comment, string baseFileName, RepId repId, long revId)
        {
            ExternalDataInfo info = new ExternalDataInfo();
            info.Volume = volume;
            info.Comment = comment;
            // Example: baseFileName "blob" and revId 42 give "blob-<repId>-42", with the repId
            // text coming from its own ToString; this equals NewFileName for segment 0.
            info.mFileName = string.Format("{0}-{1}-{2}", baseFileName, repId, revId);
            return info;
        }

        public static string NewFileName(RepId repId, long revId, ulong segment, string baseFileName)
        {
            // Segment 0 gives the unsegmented name; any other segment adds a fourth part, so revId
            // 42 with segment 3 ends in "-42-3", the same string that GetFileName(3) builds from a
            // name made by Create.
            if (segment == 0)
                return string.Format("{0}-{1}-{2}", baseFileName, repId, revId);
            return string.Format("{0}-{1}-{2}-{3}", baseFileName, repId, revId, segment);
        }

        public byte[] ToByteArray()
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                PlasticBinaryWriter bw = new PlasticBinaryWriter(ms, Encoding.Unicode);
                bw.WriteString(Volume.ToString());
                // A null comment is written as an empty string, so after a round trip Comment is
                // "" rather than null.
                if (Comment != null)
                    bw.WriteString(Comment);
                else
                    bw.WriteString(string.Empty);
                bw.WriteString(mFileName);
                bw.Close();

                return ms.GetBuffer();
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// Segment 0 returns the stored name unchanged; any other segment appends "-segment", so a
        /// stored "blob-r-42" with segment 2 becomes "blob-r-42-2".
        /// </summary>
        public string GetFileName(ulong segment)
        {
            if (segment == 0)
                return mFileName;
            return string.Format("{0}-{1}", mFileName, segment);
        }

        private static readonly ILog mLog = LogManager.GetLogger("ExternalData");
    }

    /// <summary>
    /// StorageDataWriter class handles data writing to an external storage.  (Out of the proper database).
    /// </summary>
    public class ExternalStorageDataWriter
    {
        Stream mStream = null;

        public ExternalStorageDataWriter(string file)
        {
            // FileMode.CreateNew makes construction throw if the file already exists.
            mStream = new FileStream(file, FileMode.CreateNew, FileAccess.Write);
        }

        public ExternalStorageDataWriter(Stream stream)
        {
            mStream = stream;
        }

        /// <summary>
        /// Writes one block at the stream's current position: the volume GUID string, then the file
        /// data through PacketFileReader.WriteFileData with the given size;
        /// ExternalStorageDataReader.Read expects exactly this layout.
        /// </summary>
        public void WriteData(Guid volume, int size, PacketFileReader.FileData data)
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(mStream, Encoding.Unicode);
            writer.WriteString(volume.ToString());

            PacketFileReader.WriteFileData(data, size, writer);
        }

        public void Close()
        {
            mStream.Close();
        }
    }

    /// <summary>
    /// StorageDataReader class reads the data written with StorageDataWriter.
    /// </summary>
    public class ExternalStorageDataReader
    {
        Stream mStream;
        string mFile = string.Empty;

        static readonly ILog mLog = LogManager.GetLogger("ExternalData");

        public ExternalStorageDataReader(string file)
        {
            mStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            mFile = file;
        }

        public ExternalStorageDataReader(Stream stream)
        {
            mStream = stream;
        }

        /// <summary>
        /// Reads and parses the leading volume string, then fills data through
        /// PacketFileReader.ReadFileData and returns its count; on an IOException it logs and
        /// returns 0.
        /// </summary>
        public int Read(Guid volume, ref PacketFileReader.FileData data)
        {
            try
            {
                BinaryReader reader = new BinaryReader(mStream, Encoding.Unicode);
                string volumeString = reader.ReadString();
                Guid found = new Guid(volumeString);

                return PacketFileReader.ReadFileData(reader, ref data);
            }
            catch (IOException e)
            {
                // mFile stays empty when the stream constructor was used, so the message then
                // names no file.
                mLog.ErrorFormat("Error trying to read {0}. {1}", mFile, e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Same block layout as the ref overload, but returns the data itself, or the default value
        /// after an IOException.
        /// </summary>
        public PacketFileReader.FileData Read(Guid volume)
        {
            try
            {
                BinaryReader reader = new BinaryReader(mStream, Encoding.Unicode);
                string volumeString = reader.ReadString();
                Guid found = new Guid(volumeString);

                return PacketFileReader.ReadFileData(reader);
            }
            catch (IOException e)
            {
                mLog.ErrorFormat("Error trying to read {0}. {1}", mFile, e.Message);
                return default(PacketFileReader.FileData);
            }
        }

        public void Close()
        {
            mStream.Close();
        }
    }

    /// <summary>
    /// Configuration file for ExternalDataStorageManager.
    /// </summary>
    public class ExternalDataConfiguration
    {
        /// <summary>
        /// Reads one location per line after trimming whitespace, skipping blank lines and lines
        /// that start with '#'; a missing file gives an empty list. Example: the lines "  /data/ext
        /// ", "" and "# old" yield only "/data/ext".
        /// </summary>
        public static List<string> GetExternalDataLocations(string configFile)
        {
            List<string> locations = new List<string>();
            if (!File.Exists(configFile))
                return locations;

            TextReader reader = new StreamReader(configFile);
            try
            {
                string location;
                while ((location = reader.ReadLine()) != null)
                {
                    location = location.Trim();
                    if (location == string.Empty ||
                        location.StartsWith("#"))
                    {
                        continue;
                    }
                    locations.Add(location);
                }
            }
            finally
            {
                reader.Close();
            }
            return locations;
        }
    }
}
