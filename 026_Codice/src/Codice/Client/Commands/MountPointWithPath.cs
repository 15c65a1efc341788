/*
 * Adds a workspace path to a MountPoint and converts repository paths between the mount's own view
 * and the workspace's. Root mounts sit at "/" and pass paths through unchanged. For a nested
 * mount, GetFullCmPath prepends the mount path and GetRelativeCmPath strips it. Equality and
 * hashing use only the mount id, so the path and repository spec play no part when instances are
 * compared or used as keys.
 */
using System;

using Codice.Client.Commands.Mount;
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class MountPointWithPath : IEquatable<MountPointWithPath>
    {
        public MountPointWithPath(
            MountPointId mountId, RepositorySpec repSpec, string mountPath)
            : this(new MountPoint(mountId, repSpec), mountPath)
        {
        }

        public MountPointWithPath(
            MountPoint mount, string mountPath)
        {
            CmAssert.CheckForNullParams(
                mount);

            CmAssert.CheckForEmptyStringParam(mountPath);

            mMount = mount;
            mMountPath = mountPath;
        }

        public MountPointId Id
        {
            get { return mMount.Id; }
        }

        public RepositorySpec RepSpec
        {
            get { return mMount.RepSpec; }
        }

        /// <summary>
        /// The path on the workspace (not viewpath)
        /// </summary>
        public string MountPath
        {
            get { return mMountPath; }
        }

        public MountPoint Mount
        {
            get { return mMount;}
        }

        public bool IsWorkspaceRoot
        {
            get { return mMount.Id.IsWorkspaceRoot; }
        }

        public bool IsNotLoadedRoot
        {
            get { return mMount.Id.IsNotLoadedRoot; }
        }

        public bool IsRoot
        {
            get { return mMount.Id.IsRoot; }
        }

        /// <summary>
        /// Root factories always pass "/" as the mount path; GetFullCmPath and GetRelativeCmPath
        /// return paths unchanged for roots, so that path is never prepended or stripped.
        /// </summary>
        public static MountPointWithPath BuildWorkspaceRootMountPoint(
            RepositoryInfo repInfo)
        {
            return BuildWorkspaceRootMountPoint(repInfo.GetRepSpec());
        }

        public static MountPointWithPath BuildWorkspaceRootMountPoint(
            RepositorySpec repSpec)
        {
            return new MountPointWithPath(
                MountPoint.BuildWorkspaceRootMountPoint(repSpec), "/");
        }

        public static MountPointWithPath BuildNotLoadedRootMountPoint(
            RepositoryInfo repInfo)
        {
            return BuildNotLoadedRootMountPoint(repInfo.GetRepSpec());
        }

        public static MountPointWithPath BuildNotLoadedRootMountPoint(
            RepositorySpec repSpec)
        {
            return new MountPointWithPath(
                MountPoint.BuildNotLoadedRootMountPoint(repSpec), "/");
        }

        /// <summary>
        /// With MountPath "/lib", "/src/a.cs" becomes "/lib/src/a.cs" and "/" becomes "/lib";
        /// cmPath is expected to start with '/' since the two are joined directly.
        /// </summary>
        public string GetFullCmPath(string cmPath)
        {
            if (IsRoot)
                return cmPath;

            if (cmPath == "/")
                return MountPath;

            return MountPath + cmPath;
        }

        /// <summary>
        /// With MountPath "/lib", "/lib/src/a.cs" becomes "/src/a.cs" and "/lib" becomes "/". The
        /// result drops MountPath.Length characters without comparing them, so cmPath must lie
        /// under this mount, and a shorter path throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetRelativeCmPath(string cmPath)
        {
            if (IsRoot)
                return cmPath;

            if (string.IsNullOrEmpty(cmPath))
                return cmPath;

            // String == is an ordinal, case-sensitive comparison.
            if (MountPath == cmPath)
                return "/";

            return cmPath.Substring(MountPath.Length);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MountPointWithPath);
        }

        public override int GetHashCode()
        {
            return mMount.Id.GetHashCode();
        }

        public bool Equals(MountPointWithPath other)
        {
            if (other == null)
                return false;

            return mMount.Id.Equals(other.mMount.Id);
        }

        readonly MountPoint mMount;
        readonly string mMountPath;
    }
}
