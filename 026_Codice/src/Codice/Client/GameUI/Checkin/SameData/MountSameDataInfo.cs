/*
 * Groups per-mount collections under a mount id and its MountCmPath, and orders such groups by
 * that path in reverse.
 */
using System.Collections.Generic;
using System;

using Codice.Client.Commands.Mount;
using Codice.Client.Common.GameUI.Checkin;

namespace Codice.Client.GameUI.Checkin.SameData
{
    class MountSameDataInfo
    {
        internal readonly MountPointId MountId;
        internal readonly string MountCmPath;

        /// <summary>
        /// These collections are created with the object and never replaced; only their contents
        /// can change.
        /// </summary>
        internal readonly IResultFinder OriginalRevisions = new ResultFinder();
        internal readonly Dictionary<object, GameUICheckinItemData> FilteredChanges =
            new Dictionary<object, GameUICheckinItemData>();

        internal readonly IList<string> FilteredFilesCmPaths =
            new List<string>();

        internal MountSameDataInfo(
            MountPointId mountId, string mountCmPath)
        {
            MountId = mountId;
            MountCmPath = mountCmPath;
        }
    }

    /// <summary>
    /// Negating the wrapped comparer's result reverses its order, so under an ordinal comparer
    /// "/a/b" sorts before "/a" and nested mounts come before their parents.
    /// </summary>
    class MountSameDataInfoReversePathComparer : IComparer<MountSameDataInfo>
    {
        public MountSameDataInfoReversePathComparer(
            StringComparer pathComparer)
        {
            mPathComparer = pathComparer;
        }

        public int Compare(
            MountSameDataInfo x, MountSameDataInfo y)
        {
            return -mPathComparer.Compare(x.MountCmPath, y.MountCmPath);
        }

        StringComparer mPathComparer;
    }
}
