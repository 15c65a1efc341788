/*
 * Captures a file's UTC last-write time and length so two snapshots can be compared for change. A
 * missing file, like the parameterless constructor, keeps DateTime.MinValue and 0, so all such
 * stamps are equal to each other.
 */
using System;
using System.IO;

namespace Codice.Client.Common
{
    public class FileStamp : IEquatable<FileStamp>
    {
        public FileStamp() { }
        public FileStamp(string file)
        {
            FileInfo info = new FileInfo(file);
            if (!info.Exists)
                return;

            mTime = info.LastWriteTimeUtc;
            mSize = info.Length;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (33 * timeHash) ^ sizeHash.
            return 33 * mTime.GetHashCode() ^ mSize.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FileStamp))
                return false;

            FileStamp cast = obj as FileStamp;
            return Equals(cast);
        }

        public bool Equals(FileStamp stamp)
        {
            if (stamp == null)
                return false;

            // Time and size must both match; the file path is not part of the identity.
            return stamp.mSize == mSize && stamp.mTime.Equals(mTime);
        }

        public override string ToString()
        {
            // This gives the form "ticks/size"; a missing file gives "0/0".
            return string.Format("{0}/{1}", mTime.Ticks, mSize);
        }

        DateTime mTime = DateTime.MinValue;
        long mSize = 0;
    }
}
