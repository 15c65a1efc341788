/*
 * Reads a file's private and cached sizes from a companion info file named by appending "@info" to
 * its path. Parse(lines) takes the first space-separated token after "private: " and after
 * "cached: ", parses it as a double and truncates it to long. The path overload catches and logs
 * any error and returns null. IsCached is true when either size is above zero.
 */
using System;
using System.IO;

using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class VfsFileSize
    {
        public long PrivateSizeInBytes
        {
            get { return mPrivateSizeInBytes; }
            private set { mPrivateSizeInBytes = value; }
        }

        public long CachedSizeInBytes
        {
            get { return mCachedSizeInBytes; }
            private set { mCachedSizeInBytes = value; }
        }

        public bool IsCached { get { return PrivateSizeInBytes > 0 || CachedSizeInBytes > 0; } }

        public static VfsFileSize Parse(string path)
        {
            try
            {
                // For "a.bin" the info is read from "a.bin@info".
                string fileInfoPath = string.Format("{0}@{1}", path, VFS_INFO);

                return Parse(File.ReadAllLines(fileInfoPath));
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error parsing VfsFileSize: {0}", ex.Message);
                return null;
            }
        }

        public static VfsFileSize Parse(string[] lines)
        {
            if (lines.Length == 0)
            {
                mLog.Error("Invalid VfsFileSize info");
                return null;
            }

            string[] privateItems = null;
            string[] cachedItems = null;
            foreach (string line in lines)
            {
                // If a prefix appears on several lines, the last such line wins.
                if (line.StartsWith(PRIVATE))
                    privateItems = line.Substring(PRIVATE.Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (line.StartsWith(CACHED))
                    cachedItems = line.Substring(CACHED.Length).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Both lines must be present and each must carry a token; otherwise null is returned.
            if (privateItems == null || cachedItems == null || privateItems.Length < 1 || cachedItems.Length < 1)
            {
                mLog.ErrorFormat("Invalid VfsFileSize info: " + string.Join(Environment.NewLine, lines));
                return null;
            }

            // Example: "private: 1024.7" and "cached: 0" give 1024 and 0, so IsCached is true. A
            // non-numeric token throws here, and only the path overload turns that into null.
            return new VfsFileSize(
                (long)double.Parse(privateItems[0]),
                (long)double.Parse(cachedItems[0]));
        }

        VfsFileSize(long privateSizeInBytes, long cachedSizeInBytes)
        {
            PrivateSizeInBytes = privateSizeInBytes;
            CachedSizeInBytes = cachedSizeInBytes;
        }

        const string PRIVATE = "private: ";
        const string CACHED = "cached: ";
        const string VFS_INFO = "info";

        long mPrivateSizeInBytes;
        long mCachedSizeInBytes;

        static readonly ILog mLog = LogManager.GetLogger("VfsFileSize");
    }
}
