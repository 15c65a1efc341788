/*
 * Pairs a mount point id with the repository spec it refers to, and orders mount points that carry
 * paths by their mount path. MountPoint equality and hashing use only the id. Two instances with
 * the same id but different repository specs therefore compare equal and land in the same hash
 * bucket.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class MountPoint : IEquatable<MountPoint>
    {
        public readonly Mount.MountPointId Id;
        public readonly RepositorySpec RepSpec;

        public MountPoint(Mount.MountPointId id, RepositorySpec repSpec)
        {
            CmAssert.CheckForNullParams(
                id,
                repSpec);

            Id = id;
            RepSpec = repSpec;
        }

        /// <summary>
        /// Both factory methods use the shared root ids from MountPointId, so any two
        /// workspace-root MountPoints are equal whatever their repository.
        /// </summary>
        public static MountPoint BuildWorkspaceRootMountPoint(RepositorySpec repSpec)
        {
            return new MountPoint(
                Mount.MountPointId.WORKSPACE_ROOT, repSpec);
        }

        public static MountPoint BuildNotLoadedRootMountPoint(RepositorySpec repSpec)
        {
            return new MountPoint(
                Mount.MountPointId.NOT_LOADED_ROOT, repSpec);
        }

        public bool IsNotLoadedRoot
        {
            get { return Id.IsNotLoadedRoot; }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MountPoint);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public bool Equals(MountPoint other)
        {
            if (other == null)
                return false;

            return Id.Equals(other.Id);
        }
    }

    public class MountPointCmPathComparer : IComparer<MountPointWithPath>
    {
        public MountPointCmPathComparer(StringComparer pathComparer)
        {
            mPathComparer = pathComparer;
        }

        /// <summary>
        /// Compares only MountPath with the supplied StringComparer, so ordering, for example
        /// ordinal versus case-insensitive, follows that comparer; x and y must be non-null because
        /// both are dereferenced.
        /// </summary>
        public int Compare(MountPointWithPath x, MountPointWithPath y)
        {
            return mPathComparer.Compare(x.MountPath, y.MountPath);
        }

        StringComparer mPathComparer;
    }
}
