/*
 * Builds mount points for the xlink involved in a merge conflict. For a copy merge it uses the
 * source side, and otherwise the destination side. Each builder derives the mount id from the
 * xlink GUID and the parent mount id, and looks up the repository spec against the parent's spec.
 * The two path variants differ only in where the path comes from: the client path resolver or the
 * parent mount's full path.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public static class XlinkMountPointBuilder
    {
        public static MountPointWithPath BuildXlinkMountPointWithClientPath(
            IExplodedXlinkConflict eXlinkConflict,
            MountPoint parentMount,
            MergePathResolver pathResolver)
        {
            // The side chosen here follows the same copy-merge rule as
            // GetXlinkDiffForWritableConflict, but for exploded conflicts.
            var diffXlinkInvolved = 
                eXlinkConflict.IsCopyMerge ? eXlinkConflict.Src : eXlinkConflict.Dst;

            return new MountPointWithPath(
                Commands.Mount.MountPointId.BuildForXlink(diffXlinkInvolved.Xlink.GUID, parentMount.Id),
                XlinkResolver.Get().GetValidRepositorySpec(diffXlinkInvolved.Xlink, parentMount.RepSpec),
                pathResolver.GetDifferencePath(diffXlinkInvolved));
        }

        public static MountPointWithPath BuildXlinkMountPointWithServerPath(
            WritableXlinkConflict wXlinkConflict,
            MountPointWithPath parentMount)
        {
            DiffXlinkChanged diffXlinkInvolved = GetXlinkDiffForWritableConflict(wXlinkConflict);

            return new MountPointWithPath(
                Commands.Mount.MountPointId.BuildForXlink(diffXlinkInvolved.Xlink.GUID, parentMount.Id),
                XlinkResolver.Get().GetValidRepositorySpec(diffXlinkInvolved.Xlink, parentMount.RepSpec),
                parentMount.GetFullCmPath(diffXlinkInvolved.Path));
        }

        public static MountPoint BuildXlinkMountPoint(WritableXlinkConflict wXlinkConflict, MountPoint parentMount)
        {
            DiffXlinkChanged diffXlinkInvolved = GetXlinkDiffForWritableConflict(wXlinkConflict);
            return new MountPoint(
                Commands.Mount.MountPointId.BuildForXlink(diffXlinkInvolved.Xlink.GUID, parentMount.Id),
                XlinkResolver.Get().GetValidRepositorySpec(diffXlinkInvolved.Xlink, parentMount.RepSpec));
        }

        /// <summary>
        /// Only the id is built, so this needs no repository spec lookup.
        /// </summary>
        public static Commands.Mount.MountPointId BuildXlinkMountPointId(
            WritableXlinkConflict wXlinkConflict, Commands.Mount.MountPointId parentMount)
        {
            DiffXlinkChanged diffXlinkInvolved = GetXlinkDiffForWritableConflict(wXlinkConflict);
            return Commands.Mount.MountPointId.BuildForXlink(diffXlinkInvolved.Xlink.GUID, parentMount);
        }

        /// <summary>
        /// The three writable-conflict builders share this helper, so they always pick the same
        /// side.
        /// </summary>
        static DiffXlinkChanged GetXlinkDiffForWritableConflict(WritableXlinkConflict wXlinkConflict)
        {
            return wXlinkConflict.IsCopyMerge ? wXlinkConflict.Src : wXlinkConflict.Dst;
        }
    }
}
