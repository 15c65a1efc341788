/*
 * Resolves a workspace cm path to its mount, and through the mount to a repository spec and
 * repository info. Each lookup first throws if the path lies under an unresolved xlink. It then
 * maps the path back through the first matching move rule and picks the mount with the longest
 * containing mount path. The constructor only stores references to the lists and the resolver, and
 * every call reads them.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Finds the mount a workspace cm path belongs to: the mount with the longest path that
    /// contains it. A path under a moved tree (a move transformer rule) is looked up where the
    /// tree is in the repository; a path under an xlink that could not be resolved fails with the
    /// error of that xlink.
    /// </summary>
    public class MountPointResolver : IMountPointResolver
    {
        public MountPointResolver(
            IList<MountPointWithPath> mountPoints,
            IList<ExtendedTransformerRule> transformerRules,
            IRepositorySpecResolver repSpecResolver)
            : this(mountPoints, transformerRules, null, repSpecResolver)
        {
        }

        /// <summary>
        /// unresolvedXlinks maps an xlink's cm path to the exception rethrown for any path at or
        /// under it. Null, as the three-argument constructor passes, turns that check off.
        /// </summary>
        public MountPointResolver(
            IList<MountPointWithPath> mountPoints,
            IList<ExtendedTransformerRule> transformerRules,
            Dictionary<string, Exception> unresolvedXlinks,
            IRepositorySpecResolver repSpecResolver)
        {
            mMountPoints = mountPoints;
            mTransformerRules = transformerRules;
            mUnresolvedXlinks = unresolvedXlinks;
            mRepSpecResolver = repSpecResolver;
        }

        public MountPointWithPath GetMountPointFromPath(string cmpath)
        {
            // The xlink check runs on the path as given, before any move rule maps it.
            CheckNotUnderUnresolvedXlink(cmpath);

            // Mounts are matched against the repository location, so a moved path is compared with
            // where its tree actually lives.
            string repositoryPath = GetRepositoryPath(cmpath);

            MountPointWithPath result = null;

            foreach (MountPointWithPath mount in mMountPoints)
            {
                if (!IsUnder(repositoryPath, mount.MountPath))
                    continue;

                // The longest mount path wins, so for "/a/b/c" a mount at "/a/b" beats one at
                // "/a". On equal lengths the mount earlier in the list stays. The result is null
                // when no mount contains the path.
                if (result == null || mount.MountPath.Length > result.MountPath.Length)
                    result = mount;
            }

            return result;
        }

        public RepositoryInfo GetRepositoryInfoFromPath(string cmpath)
        {
            RepositorySpec repSpec = GetRepositorySpecFromPath(cmpath);

            // No mount for the path gives null here instead of asking the resolver.
            if (repSpec == null)
                return null;

            return mRepSpecResolver.GetRepInfo(repSpec);
        }

        public RepositorySpec GetRepositorySpecFromPath(string cmpath)
        {
            MountPointWithPath mount = GetMountPointFromPath(cmpath);

            return mount == null ? null : mount.RepSpec;
        }

        void CheckNotUnderUnresolvedXlink(string cmpath)
        {
            if (mUnresolvedXlinks == null)
                return;

            // When a path lies under several unresolved xlinks, dictionary enumeration order
            // decides which exception is thrown.
            foreach (KeyValuePair<string, Exception> unresolved in mUnresolvedXlinks)
            {
                if (IsUnder(cmpath, unresolved.Key))
                    throw unresolved.Value;
            }
        }

        string GetRepositoryPath(string cmpath)
        {
            if (mTransformerRules == null)
                return cmpath;

            foreach (ExtendedTransformerRule extendedRule in mTransformerRules)
            {
                TransformerMoveRule moveRule = extendedRule.Rule as TransformerMoveRule;

                // Only move rules count, and the first one whose destination contains the path is
                // used.
                if (moveRule == null || !IsUnder(cmpath, moveRule.Destination))
                    continue;

                // Example: a rule with Path "/src" and Destination "/moved/src" maps
                // "/moved/src/a.c" to "/src" + "/a.c" = "/src/a.c".
                return moveRule.Path + cmpath.Substring(moveRule.Destination.Length);
            }

            return cmpath;
        }

        /// <summary>
        /// True when cmpath equals parentPath or lies under it, and the root directory contains
        /// every path. The separator check keeps "/ab" from counting as under "/a". The comparison
        /// is ordinal, so case matters.
        /// </summary>
        static bool IsUnder(string cmpath, string parentPath)
        {
            if (parentPath == InternalNames.RootDir)
                return true;

            if (!cmpath.StartsWith(parentPath, StringComparison.Ordinal))
                return false;

            return cmpath.Length == parentPath.Length ||
                cmpath[parentPath.Length] == InternalNames.CMSeparator;
        }

        readonly IList<MountPointWithPath> mMountPoints;
        readonly IList<ExtendedTransformerRule> mTransformerRules;
        readonly Dictionary<string, Exception> mUnresolvedXlinks;
        readonly IRepositorySpecResolver mRepSpecResolver;
    }
}
