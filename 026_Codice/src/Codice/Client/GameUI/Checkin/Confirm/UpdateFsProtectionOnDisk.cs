/*
 * Applies the permissions returned by a checkin to the files and directories of one mount on disk,
 * on every platform except Windows. For each change it skips deletions, move sources and plain
 * moves. It reads the stored permission from the result finder, by item id or by xlink GUID. A
 * write that fails is logged and does not stop the loop.
 */
using System.Collections.Generic;

using Codice.CM.Client.Differences;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Common.GameUI.Checkin;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.GameUI.Checkin.Confirm
{
    internal static class UpdateFsProtectionOnDisk
    {
        internal static void TryUpdate(
            string wkPath,
            MountPointId mountId,
            CheckinChangesFinder ciChangesFinder,
            IResultFinder resultFinder)
        {
            // On Windows the method returns immediately, so nothing is read from the finder.
            if (PlatformIdentifier.IsWindows())
                return;

            List<TreeChangedNode> chgsUnderWk = ciChangesFinder.GetChangesByMount(mountId);

            foreach (TreeChangedNode chg in chgsUnderWk)
            {
                if (chg.Deleted || chg.MovedSrc)
                    continue;

                //In case of moved items that weren't checked out, there's no security change
                //because the item was directly moved on disk
                if (chg.MovedDst && !chg.CheckedOut)
                    continue;

                int fsProtection;
                if (!TryGetFsProtection(mountId, chg, resultFinder, out fsProtection))
                    continue;

                TrySetFsProctionOnDisk(
                    chg.GetClientPath(wkPath), chg.IsDirectory(), fsProtection);
            }
        }

        static bool TryGetFsProtection(
            MountPointId mountId,
            TreeChangedNode chg,
            IResultFinder resultFinder,
            out int fsProtection)
        {
            // Plain items, and xlinked items whose xlink GUID equals the mount's own id, are
            // looked up by item id. Other xlinked items use the xlink's permission entry. When no
            // entry is found, `false` is returned and the item is skipped.
            if (!chg.Xlinked)
                return resultFinder.TryGetResultFsProtection(
                    chg.RevInfo.ItemId, out fsProtection);

            if (chg.Xlink.GUID == mountId.Id)
                return resultFinder.TryGetResultFsProtection(
                    chg.RevInfo.ItemId, out fsProtection);

            return resultFinder.TryGetXlinkResultFsProtection(
                chg.Xlink.GUID, out fsProtection);
        }

        static void TrySetFsProctionOnDisk(
            string path, bool bIsDirectory, int fsProtection)
        {
            // Errors are caught and logged, so one failed permission change cannot abort the
            // remaining items or the caller's checkin.
            try
            {
                BaseServices.SetItemFSProtection(path, bIsDirectory, fsProtection, true);
            }
            catch (System.Exception e)
            {
                mLog.ErrorFormat(
                    "Error setting the FS protection '{0}' to '{1}'. Error: {2}",
                    FSProtectionConverter.GetUnixPermissionsString(fsProtection),
                    path, e.Message);

                mLog.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
