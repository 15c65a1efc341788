/*
 * Copies a merge result file onto its workspace destination. The destination's read-only attribute
 * is cleared first, then regular files are overwritten in place. Symlink revisions go through
 * SymlinkCopy, which sets the destination link from the merged result instead of copying bytes
 * whenever symlinks are supported.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class MergeFileResultApplier
    {
        internal static bool ApplyResult(
            string src,
            string dst,
            EnumRevisionType type,
            ApplyMerge.INotifyMessage notifyMergeMsg)
        {
            BaseServices.SetNonReadOnlyAttributes(dst);

            // The attributes are already cleared, so a result that is the destination itself needs
            // no copy.
            if (dst == src)
                return true;

            if (type == EnumRevisionType.enSymLink)
                return SymlinkCopy(src, dst, notifyMergeMsg);

            try
            {
                BaseServices.CopyFile(src, dst, true);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error copying [{0}] to [{1}]. {2}", src, dst, ex.Message);
                throw;
            }
            return true;
        }

        static bool SymlinkCopy(
            string src,
            string dst,
            ApplyMerge.INotifyMessage notifyMergeMsg)
        {
            if (!SymlinkSupport.IsUnixOrEnabled())
            {
                // Cannot do a final check in Windows
                // as some issues can be fixed later
                //( UI options, toolconfig or Xlink yml update )
                System.IO.File.Copy(src, dst, true);
                return true;
            }

            // A result that is itself a link supplies its target directly. Otherwise the result is
            // a text file whose single line is the target.
            if (Platform.IsSymlink(src))
            {
                string mergedSymlinkTarget = Platform.GetSymlinkTarget(src);
                return BaseServices.Symlink.Update(dst, mergedSymlinkTarget);
            }

            using (System.IO.StreamReader file = new System.IO.StreamReader(src))
            {
                string mergedLinkContent = file.ReadLine();

                // A second line means the merge produced more than one target. The user is
                // notified and the destination is left unchanged.
                if (file.ReadLine() != null)
                {
                    Codice.Client.BaseCommands.Merge.ApplyMergeOperations.Notify
                        .MultipleLinkTargets(dst, notifyMergeMsg);
                    return false;
                }

                return BaseServices.Symlink.Update(dst, mergedLinkContent);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
