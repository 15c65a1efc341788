/*
 * Wraps a solved tree, its changeset id, the mount points, the unresolved xlinks and the
 * transformer rules as a TreeContent. Path-to-repository questions go to a MountPointResolver,
 * which is built on the first GetRepositoryInfo call from the fields held at that moment. The
 * other queries read the stored mount list and xlink dictionary directly.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public class TreeContentBuilder : TreeContent
    {
        /// <summary>
        /// Uses RepositorySpecResolverProvider.Get() as the repository spec resolver.
        /// </summary>
        public TreeContentBuilder(
            TreeNode tree,
            long csetId,
            List<MountPointWithPath> mountPoints,
            Dictionary<string, System.Exception> unresolvedXlinks,
            IList<ExtendedTransformerRule> transformerRules)
            : this(tree, csetId, mountPoints, unresolvedXlinks,
            transformerRules, RepositorySpecResolverProvider.Get())
        {
        }

        public TreeContentBuilder(
            TreeNode tree,
            long csetId,
            List<MountPointWithPath> mountPoints,
            Dictionary<string, System.Exception> unresolvedXlinks,
            IList<ExtendedTransformerRule> transformerRules,
            IRepositorySpecResolver repSpecResolver)
        {
            // Only the resolver is checked for null here; the other arguments are stored as given.
            CmAssert.CheckForNullParam(repSpecResolver);

            Tree = tree;
            ChangesetId = csetId;

            TransformerRules = transformerRules;

            mMountPoints = mountPoints;
            mUnresolvedXlinks = unresolvedXlinks;
            mRepSpecResolver = repSpecResolver;
        }

        public override RepositoryInfo GetRepositoryInfo(string cmPath)
        {
            return GetMountPointResolver().GetRepositoryInfoFromPath(cmPath);
        }

        public override RepositorySpec GetRootRepSpec()
        {
            // Returns the spec of the first mount point whose id reports IsRoot, or null when none
            // does.
            foreach(MountPointWithPath mp in mMountPoints)
            {
                if (mp.Id.IsRoot)
                    return mp.RepSpec;
            }

            return null;
        }

        public override IList<MountPointWithPath> GetMountPoints()
        {
            // Returns a copy, so callers can add or remove entries without changing this builder's
            // list.
            return new List<MountPointWithPath>(mMountPoints);
        }

        public override Dictionary<string, System.Exception> GetUnresolvedXlinks()
        {
            return mUnresolvedXlinks;
        }

        public override bool IsUnresolvedXlink(string cmPath)
        {
            // A null dictionary counts as no unresolved xlinks; key matching uses whatever
            // comparer the dictionary was built with.
            return mUnresolvedXlinks != null &&
                   mUnresolvedXlinks.ContainsKey(cmPath);
        }

        IMountPointResolver GetMountPointResolver()
        {
            // Created once and then reused; reassigning TransformerRules after the first call
            // doesn't reach the existing resolver.
            if(mMountPointResolver == null)
            {
                mMountPointResolver = new MountPointResolver(
                    mMountPoints, TransformerRules, mUnresolvedXlinks, mRepSpecResolver);
            }

            return mMountPointResolver;
        }

        IRepositorySpecResolver mRepSpecResolver;
        List<MountPointWithPath> mMountPoints;
        Dictionary<string, System.Exception> mUnresolvedXlinks;
        IMountPointResolver mMountPointResolver;
    }
}
