/*
 * Writes one file's downloaded data under a lock per output path, which a static map shares among
 * every writer of that path. The caller calls Open, which takes the lock and opens the stream. It
 * then writes with Append or WritePartialOnOffset, and finally calls Close and ReleaseLock on the
 * same thread. Append writes at the end, passing small files through an optional end-of-line
 * converter that sets the final hash and size. WritePartialOnOffset places data at a given offset
 * and grows the file as needed.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Writes the data of one downloaded file. Each write opens the file, writes and closes it;
    /// the file's lock is held from Open to ReleaseLock, so segments written by several threads
    /// do not mix. The first open of a file that comes whole truncates it.
    /// </summary>
    public class ObjectDataWriter
    {
        public static ObjectDataWriter Build(
            DownloadFileInfo info, EolConversionFilter eolConversionFilter)
        {
            EolConversion conversion = EolConversion.None;

            // Big files never get a conversion, so their data is written exactly as it comes.
            if (eolConversionFilter != null && !info.IsBigFile)
                conversion = eolConversionFilter.GetEolConversionForExtension(info.outputfile);

            return new ObjectDataWriter(info, conversion);
        }

        ObjectDataWriter(DownloadFileInfo info, EolConversion conversion)
        {
            mInfo = info;

            if (conversion != EolConversion.None)
                mEolConverter = new EolDataConverter(conversion);
        }

        public bool Open()
        {
            mLock = GetLock(mInfo.outputfile);
            // The monitor is still held after Open returns; the Monitor.Exit in ReleaseLock must
            // run on this same thread, or it throws.
            Monitor.Enter(mLock);

            try
            {
                string dir = Path.GetDirectoryName(mInfo.outputfile);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                mStream = new FileStream(
                    mInfo.outputfile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);

                // Only the first Open of this writer truncates, and only for a small file; a big
                // file keeps bytes already written at other offsets.
                if (!mbOpened && !mInfo.IsBigFile)
                    mStream.SetLength(0);

                mbOpened = true;
                return true;
            }
            catch
            {
                ReleaseLock();
                throw;
            }
        }

        public bool Append(byte[] data, int dataLen, bool bLastSegment)
        {
            mStream.Seek(0, SeekOrigin.End);

            if (mEolConverter == null)
            {
                if (dataLen > 0)
                    mStream.Write(data, 0, dataLen);
                return true;
            }

            if (dataLen > 0)
            {
                // Leaves room for the converted data to be up to twice the input length.
                byte[] output = new byte[dataLen * 2];
                int outputLen;
                mEolConverter.Convert(data, dataLen, output, out outputLen);
                mStream.Write(output, 0, outputLen);
            }

            // The converter is flushed, and the file's local hash and size are taken from it, only
            // when the last segment is written.
            if (bLastSegment)
            {
                mEolConverter.Flush(mStream);
                mInfo.SetLocalFileHash(mEolConverter.GetNewHash());
                mInfo.SetLocalFileSize(mEolConverter.GetNewSize());
            }

            return true;
        }

        public bool WritePartialOnOffset(long offset, byte[] data, int dataLen)
        {
            // Extending first lets a later segment be written before earlier ones, which fill the
            // gap when they arrive.
            if (mStream.Length < offset)
                mStream.SetLength(offset);

            mStream.Seek(offset, SeekOrigin.Begin);

            if (dataLen > 0)
                mStream.Write(data, 0, dataLen);

            return true;
        }

        public void Close()
        {
            if (mStream == null)
                return;

            mStream.Close();
            mStream = null;
        }

        public void ReleaseLock()
        {
            if (mLock == null)
                return;

            // Clearing the field before Exit makes a second ReleaseLock a no-op.
            object toRelease = mLock;
            mLock = null;
            Monitor.Exit(toRelease);
        }

        static object GetLock(string path)
        {
            lock (mLocks)
            {
                object result;
                if (!mLocks.TryGetValue(path, out result))
                {
                    result = new object();
                    mLocks.Add(path, result);
                }
                return result;
            }
        }

        readonly DownloadFileInfo mInfo;
        readonly EolDataConverter mEolConverter;
        FileStream mStream;
        object mLock;
        bool mbOpened;

        /// <summary>
        /// Entries are never removed, so the lock object for a path stays the same for the life of
        /// the process.
        /// </summary>
        static readonly Dictionary<string, object> mLocks = new Dictionary<string, object>();
    }
}
