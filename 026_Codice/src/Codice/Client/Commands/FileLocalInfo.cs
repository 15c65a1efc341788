/*
 * Keeps a local file's UTC timestamp, size and hash, fixed at construction. Only the nested
 * Testing helper can change them later, and FileLocalInfoCloner copies them into a new instance.
 */
using System;

namespace Codice.Client.Commands
{
    public class FileLocalInfo
    {
        public DateTime UtcTimestamp { get { return mUtcTimestamp; } }
        public long Size { get { return mSize; } }
        public string Hash { get { return mHash; } }

        public FileLocalInfo(
            DateTime utcTimestamp, long size, string hash)
        {
            mUtcTimestamp = utcTimestamp;
            mSize = size;
            mHash = hash;
        }

        /// <summary>
        /// Being nested lets this helper write the private fields directly; no other member changes
        /// them after construction.
        /// </summary>
        public static class Testing
        {
            public static void UpdateTimestamp(FileLocalInfo localInfo, DateTime timestamp)
            {
                localInfo.mUtcTimestamp = timestamp;
            }

            public static void UpdateSize(FileLocalInfo localInfo, long size)
            {
                localInfo.mSize = size;
            }

            public static void UpdateHash(FileLocalInfo localInfo, string hash)
            {
                localInfo.mHash = hash;
            }
        }

        DateTime mUtcTimestamp;
        long mSize = -1;
        string mHash;
    }

    public static class FileLocalInfoCloner
    {
        /// <summary>
        /// Null input gives null; otherwise a new instance with the same three values. Strings are
        /// immutable, so sharing the hash reference cannot carry later changes across.
        /// </summary>
        public static FileLocalInfo Clone(FileLocalInfo localInfo)
        {
            if (localInfo == null)
                return null;

            return new FileLocalInfo(
                localInfo.UtcTimestamp, localInfo.Size, localInfo.Hash);
        }
    }
}
