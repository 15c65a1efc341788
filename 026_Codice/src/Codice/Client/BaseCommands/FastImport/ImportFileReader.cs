/*
 * Reads a fast-import file through a small in-memory buffer and hands out text lines and raw byte
 * ranges. It keeps a virtual position that counts the bytes consumed, separate from where the
 * underlying stream actually is. Blob contents are not read inline: LocateBlob records where a
 * blob starts and skips over its size. Later, StartBlobRead seeks the stream to that start,
 * ReadBlobFragment reads from it, and EndBlobRead restores the saved position. Static counters
 * accumulate timings and byte totals across all instances.
 */
using System;
using System.IO;
using System.Text;
using Codice.Client.BaseCommands.Import;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    class ImportFileReader
    {
        /// <summary>
        /// Process-wide statistics, in milliseconds (TickCount deltas) or in bytes. This class
        /// never resets them.
        /// </summary>
        internal static int TimeNextLine = 0;
        internal static int TimeRead = 0;
        internal static int BytesRead = 0;
        internal static int TimeSkipping = 0;

        /// <summary>
        /// Must be called before any read. It fills the first buffer.
        /// </summary>
        internal void Open(string fileName)
        {
            mInput = new FileStream(
                fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            mFileSize = mInput.Length;

            ReadBuffer();
        }

        internal void Close()
        {
            mInput.Close();
        }

        /// <summary>
        /// Returns the line read most recently, or reads one if none is cached. Read and LocateBlob
        /// clear the cache.
        /// </summary>
        internal string GetCurrentLine()
        {
            if (mCurrentLine == null)
                return GetNextLine();

            return mCurrentLine;
        }

        internal string GetNextLine()
        {
            return GetNextLine(Encoding.UTF8);
        }

        /// <summary>
        /// Copies count bytes from the buffered stream into buffer at index, refilling the buffer
        /// as needed. For example, with the 200-byte buffer, 150 bytes consumed and count 100, it
        /// copies 50 bytes, refills, then copies 50 more.
        /// </summary>
        internal int Read(byte[] buffer, int index, int count)
        {
            mCurrentLine = null;

            int iRead = 0;
            while (iRead < count)
            {
                int iRemainToRead = count - iRead;
                // Takes the rest of the request if it fits in the buffer; otherwise it takes only
                // what remains in the buffer.
                long iFragmentToRead = mPosInBuffer + iRemainToRead < mBuffer.Length ? iRemainToRead : mBuffer.Length - mPosInBuffer;

                if (iFragmentToRead > 0)
                {
                    for (int i = 0; i < iFragmentToRead; i++)
                        buffer[iRead + index + i] = mBuffer[mPosInBuffer + i];

                    iRead += (int)iFragmentToRead;
                }

                mVirtualPosInFile += iFragmentToRead;
                mPosInBuffer += iFragmentToRead;

                if (iRead < count)
                {
                    // The stream ended before count bytes.
                    if (Eof)
                        break;

                    // read new buffer
                    ReadBuffer();
                }
            }

            return iRead;
        }

        /// <summary>
        /// Records the current virtual position as the blob's start and advances past blob.Size
        /// bytes without reading them.
        /// </summary>
        internal void LocateBlob(Blob blob)
        {
            mCurrentLine = null;

            int t = Environment.TickCount;

            blob.Position = mVirtualPosInFile;

            // A short skip stays inside the buffer. A longer one seeks the stream to the new
            // position and marks the buffer as used up, so the next ReadByte refills from that
            // point.
            if (mPosInBuffer + blob.Size < mBuffer.Length)
            {
                // seek in buffer
                mPosInBuffer += blob.Size;
                mVirtualPosInFile += blob.Size;
            }
            else
            {
                mVirtualPosInFile += blob.Size;

                // seek file
                mInput.Position = mVirtualPosInFile;

                mPosInBuffer = mBuffer.Length;
            }

            ImportFileReader.TimeSkipping += Environment.TickCount - t;
        }

        /// <summary>
        /// Returns the stream's real position before seeking to the blob's start. Callers pass this
        /// value to EndBlobRead, as SaveBlobToFile does in its finally block.
        /// </summary>
        internal long StartBlobRead(Blob b)
        {
            long currentPos = mInput.Position;
            mInput.Position = b.Position;

            return currentPos;
        }

        internal void EndBlobRead(long savedPos)
        {
            mInput.Position = savedPos;
        }

        internal int ReadBlobFragment(int size, byte[] buffer)
        {
            return mInput.Read(buffer, 0, size);
        }

        /// <summary>
        /// Fills the entire buffer with random bytes seeded from the tick count and reports the
        /// buffer's full length as read.
        /// </summary>
        internal int MadeUpRandomData(byte[] buffer)
        {
            Random generator = new Random(Environment.TickCount);
            generator.NextBytes(buffer);

            return buffer.Length;
        }

        /// <summary>
        /// Picks a random file under directoryPath. The file list is cached in a static field on
        /// the first call, so later calls reuse it whatever directory they pass.
        /// </summary>
        internal string GetFileDataPath(string directoryPath)
        {
            if(directoryFiles == null)
                directoryFiles = GetFiles(directoryPath);
            return directoryFiles[(int)getRandomNumber(0.0, directoryFiles.Length)];
        }

        /// <summary>
        /// Reads the whole file into buffer starting at offset 0 and returns the file's length. The
        /// buffer must be at least that large.
        /// </summary>
        internal int ReadFileData(string filePath, byte[] buffer)
        {
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                int len = (int) fs.Length;
                int x = 0, y = 0;
                while ((x = fs.Read(buffer, y, len - y)) > 0)
                    y += x;
                return len;
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Copies the blob's bytes into a new temp file that has the extension of path. Afterwards
        /// b.TmpFile is set and the input position is restored.
        /// </summary>
        internal void SaveBlobToFile(string path, Blob b)
        {
            b.TmpFile = BaseServices.GetTmpFilePathWithExtension(
                Path.GetExtension(path));

            long currentStreamPosition = StartBlobRead(b);

            try
            {
                FileStream output = new FileStream(
                    b.TmpFile, FileMode.Create, FileAccess.Write);

                CopyStream(mInput, output, b.Size);

                output.Close();
            }
            finally
            {
                EndBlobRead(currentStreamPosition);
            }
        }

        /// <summary>
        /// Copies at most size bytes in chunks of up to 32 KB, and stops early if the input runs
        /// out.
        /// </summary>
        void CopyStream(Stream input, Stream output, long size)
        {
            long iCopied = 0;

            while (iCopied < size)
            {
                long iLeft = size - iCopied;

                int iBufferLen = iLeft < mCopyStreamBuffer.Length ?
                    (int)iLeft : mCopyStreamBuffer.Length;

                int iRead = input.Read(mCopyStreamBuffer, 0, iBufferLen);
                if (iRead <= 0)
                    break;
                output.Write(mCopyStreamBuffer, 0, iRead);

                iCopied += iRead;
            }
        }

        /// <summary>
        /// Based only on the virtual position, so it becomes true once every byte of the file has
        /// been consumed.
        /// </summary>
        internal bool Eof
        {
            get { return mVirtualPosInFile >= mFileSize; }
        }

        /// <summary>
        /// Returns Eol at end of file so that line loops end. Refills the buffer once it has been
        /// used up.
        /// </summary>
        byte ReadByte()
        {
            if (Eof)
                return Eol;

            if(mPosInBuffer >= mBuffer.Length)
            {
                ReadBuffer();
            }

            if (Eof)
                return Eol;

            mVirtualPosInFile++;
            return mBuffer[mPosInBuffer++];
        }

        /// <summary>
        /// Reads bytes up to a newline and decodes them. Empty lines are skipped until end of file.
        /// The line buffer grows when a line is longer than it.
        /// </summary>
        string GetNextLine(System.Text.Encoding enc)
        {
            int t = Environment.TickCount;
            int iCharCount = 0;

            do
            {
                byte currentByte;
                while ((currentByte = ReadByte()) != Eol)
                {
                    // Doubles the line buffer when a line outgrows it, for example from 1000 to
                    // 2000 bytes.
                    if (iCharCount >= mLineBuffer.Length)
                        Array.Resize(ref mLineBuffer, mLineBuffer.Length * 2);
                    mLineBuffer[iCharCount++] = currentByte;
                }

                mCurrentLine = enc.GetString(mLineBuffer, 0, iCharCount);
            } while (!Eof && mCurrentLine == string.Empty);

            ImportFileReader.TimeNextLine += Environment.TickCount - t;

            return mCurrentLine;
        }

        /// <summary>
        /// Reads the next chunk from the stream's current position, at most one buffer long, and
        /// sets the virtual position to match the stream. At end of file it returns without
        /// changing anything.
        /// </summary>
        void ReadBuffer()
        {
            long fileRead = mInput.Position + mBuffer.Length < mFileSize ?
                mBuffer.Length : mFileSize - mInput.Position;

            if (fileRead == 0)
                return;

            mVirtualPosInFile = mInput.Position;

            int t = Environment.TickCount;
            mInput.Read(mBuffer, 0, (int)fileRead);
            ImportFileReader.TimeRead += Environment.TickCount - t;

            ImportFileReader.BytesRead += (int)fileRead;

            mPosInBuffer  = 0;
        }

        string[] GetFiles(string directoryPath)
        {
            return Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories);
        }

        double getRandomNumber(double minimum, double maximum)
        {
            Random random = new Random();
            return random.NextDouble() * (maximum - minimum) + minimum;
        }

        string mCurrentLine = null;
        byte[] mLineBuffer = new byte[1000];
        long mVirtualPosInFile = 0;
        long mPosInBuffer = 0;
        /// <summary>
        /// The buffer is 200 bytes, so skipping a blob larger than that goes through a stream seek.
        /// </summary>
        byte[] mBuffer = new byte[200];
        byte[] mCopyStreamBuffer = new byte[32768];

        static string[] directoryFiles;

        Stream mInput;
        long mFileSize;
        byte Eol = 10;
    }
}
