/*
 * Static helpers that send Unix file-system work (reading and setting permissions, symlink times,
 * and deleting, moving and retargeting symlinks) through one disk-access resolver, which the
 * factory supplies once when the type is initialised. The class also converts dates to Unix
 * seconds. Reading permissions returns -1 on Windows without calling the resolver. Setting
 * permissions may first add the bit from UnixPermissions.GetPermissionS_IWUSR, and a failure is
 * thrown again with the path added to the message.
 */
using System;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Client.Common;


namespace Codice.Client.BaseCommands.Unix
{
    public static class UnixBaseServices
    {
        internal static int GetItemFSProtection(
        string path, bool bDir)
        {
            // On Windows the caller gets the sentinel -1 and the Unix resolver is never called.
            if (PlatformIdentifier.IsWindows())
                return -1;

            int unixProtection = mFSResolver.GetItemFSProtection(path, bDir);
            // The raw value from the resolver goes through the int overload, which hands the
            // conversion to UnixPermissions.
            return GetItemFSProtection(unixProtection);
        }

        internal static int GetItemFSProtection(
            int prot)
        {
            return UnixPermissions.GetItemFSProtection(prot);
        }

        internal static void SetItemFSProtection(
            string path,
            bool bDir,
            int protection,
            bool bForceKeepWritable)
        {
            // The write bit is forced on when the caller asks for it, for directories, or when the
            // client config does not mark files read-only, so only plain files under the read-only
            // setting keep the protection they were given.
            if (bForceKeepWritable ||
                bDir ||
                !ClientConfig.Get().SetFilesAsReadOnly())
            {
                protection |= UnixPermissions.GetPermissionS_IWUSR();
            }

            try
            {
                mFSResolver.SetItemFSProtection(path, bDir, protection);
            }
            catch (Exception ex)
            {
                // The failure is thrown again as a plain Exception whose message joins the
                // original message and the item path.
                throw new Exception(string.Format(
                    "chmod: {0}. Item: {1}", ex.Message, path));
            }
        }

        internal static DateTime GetSymlinkLastWriteTimeUtc(string path)
        {
            try
            {
                return mFSResolver.GetSymlinkLastWriteTimeUtc(path);
            }
            catch (Exception ex)
            {
                // A failure is logged to the Symlink logger and the current time is returned
                // instead of an exception; GetSymlinkLastWriteTime below has no such catch and
                // lets errors through.
                mSymlinkLog.ErrorFormat(
                    "Error getting last write time for file {0}. {1}. Returning DateTime.Now",
                    path, ex.Message);

                return DateTime.Now;
            }
        }

        internal static DateTime GetSymlinkLastWriteTime(string path)
        {
            return mFSResolver.GetSymlinkLastWriteTime(path);
        }

        internal static void DeleteSymlink(string path)
        {
            mFSResolver.DeleteSymlink(path);
        }

        internal static bool IsSymlinkOnDisk(string path)
        {
            return mFSResolver.IsSymlinkOnDisk(path);
        }

        internal static void MoveSymlinkOnDisk(string oldPath, string newPath)
        {
            mFSResolver.MoveSymlinkOnDisk(oldPath, newPath);
        }

        internal static void UpdateSymlink(string path, string newTarget)
        {
            mFSResolver.UpdateSymlink(path, newTarget);
        }

        internal static long ConvertToUnixTime(DateTime datetime)
        {
            // The subtraction ignores DateTimeKind, so the input is counted as if it were UTC; the
            // cast truncates, so 1970-01-01 00:00:10.9 UTC gives 10.
            DateTime sTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(datetime - sTime).TotalSeconds;
        }



        /// <summary>
        /// One resolver is shared by every method here and is never replaced after the type is
        /// initialised.
        /// </summary>
        private static IUnixDiskAccess mFSResolver = UnixDiskAccessFactory.GetFSResolver();
        private static readonly ILog mSymlinkLog =
            LogManager.GetLogger("Symlink");
    }
}
