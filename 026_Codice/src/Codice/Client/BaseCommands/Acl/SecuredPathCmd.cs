/*
 * Runs the acl command on a secured path spec against the spec's repository, or the default
 * repository when the spec names none. It lists the secured paths on the spec's path, keeps those
 * that match the spec's tag, and then deletes them, creates one new secured path, or updates each
 * match. Branch ids are built by AclSpecHelper from the acl params together with the spec's
 * branches when creating, or with each matched path's own branch ids when updating.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Acl
{
    /// <summary>
    /// "acl" on a secured path spec: deletes the matching secured paths with --delete, updates
    /// their branches and permissions when they exist, or creates the secured path otherwise.
    /// </summary>
    internal class SecuredPathCmd
    {
        internal SecuredPathCmd(
            ICmdNotifier notifier,
            RepositoryInfo defaultRepInfo,
            string rawSecuredPathSpec,
            SecuredPathSpec spec,
            string server,
            AclParams aclParams)
        {
            mNotifier = notifier;
            mDefaultRepInfo = defaultRepInfo;
            mRawSecuredPathSpec = rawSecuredPathSpec;
            mSpec = spec;
            mAclParams = aclParams;
        }

        internal void Execute()
        {
            RepositorySpec repSpec = mSpec.repSpec ?? mDefaultRepInfo.GetRepSpec();
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            // An unresolvable repository is reported as a wrong spec, using the raw text that was
            // typed.
            if (repInfo == null)
                throw new CmClientException("INCORRECTSPEC", mRawSecuredPathSpec);

            SecuredPathCmdImpl impl = new SecuredPathCmdImpl(mNotifier);

            List<SecuredPathInfo> securedPaths = GetMatchingSecuredPaths(
                impl.GetSecuredPaths(repInfo, mSpec.path));

            if (mAclParams.Delete)
            {
                // Deleting needs at least one match; otherwise the raw spec is reported as wrong.
                if (securedPaths.Count == 0)
                    throw new CmClientException("INCORRECTSPEC", mRawSecuredPathSpec);

                foreach (SecuredPathInfo securedPath in securedPaths)
                    impl.DeleteSecuredPath(repInfo, securedPath);
                return;
            }

            if (securedPaths.Count == 0)
            {
                long[] brIds = AclSpecHelper.BuildBranchIdsFromAclParams(
                    mDefaultRepInfo, repSpec, mAclParams, mSpec.branches);

                // With nothing matching, the spec's path and tag define the new secured path.
                impl.CreateSecuredPath(repInfo, mSpec.path, mSpec.tag, brIds, mAclParams);
                return;
            }

            foreach (SecuredPathInfo securedPath in securedPaths)
            {
                // Each secured path gets its own branch id list, built from its current branches.
                long[] brIds = AclSpecHelper.BuildBranchIdsFromAclParams(
                    mDefaultRepInfo, repSpec, mAclParams, securedPath.BrIds);

                impl.UpdateSecuredPath(repInfo, securedPath, brIds, mAclParams);
            }
        }

        /// <summary>
        /// Without a tag in the spec every secured path on the path matches.
        /// </summary>
        List<SecuredPathInfo> GetMatchingSecuredPaths(IList<SecuredPathInfo> securedPaths)
        {
            List<SecuredPathInfo> result = new List<SecuredPathInfo>();
            // A null list counts as no matches, which leads to creation, or to an error under
            // --delete.
            if (securedPaths == null)
                return result;

            foreach (SecuredPathInfo securedPath in securedPaths)
            {
                // Tags are compared exactly and case-sensitively.
                if (!string.IsNullOrEmpty(mSpec.tag) && securedPath.Tag != mSpec.tag)
                    continue;

                result.Add(securedPath);
            }

            return result;
        }

        readonly ICmdNotifier mNotifier;
        readonly RepositoryInfo mDefaultRepInfo;
        readonly string mRawSecuredPathSpec;
        readonly SecuredPathSpec mSpec;
        readonly AclParams mAclParams;
    }
}
