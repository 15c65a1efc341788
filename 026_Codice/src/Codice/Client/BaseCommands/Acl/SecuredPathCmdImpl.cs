/*
 * Creates, updates, lists and deletes secured paths in a repository through the server's security
 * handler, and can also apply ACL permissions to them. Creation validates the path and tag, asks
 * the server for the new object, then sets permissions. If setting permissions throws, it deletes
 * the object again, so a failed permission change leaves no half-configured secured path. Updates
 * send the branch ids only when they differ, then apply permissions. Path lookups fall back to
 * fetching every secured path and filtering on the client when the server reports the query as not
 * supported.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Acl
{
    internal class SecuredPathCmdImpl : CmdImpl
    {
        internal SecuredPathCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        internal SecuredPathInfo CreateSecuredPath(
            RepositoryInfo repInfo, string path, string tag, long[] brIds, AclParams aclParams)
        {
            // Validation runs before any server call, so an over-long or invalid path or tag fails
            // without creating anything.
            CheckNames(path, tag);

            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(repInfo.Server);

            SecuredPathInfo securedPathInfo = securityHandler.CreateSecuredPath(
                repInfo.Id, path, tag, new LongArray(brIds));

            // A null reply from the server is passed back unchanged and no permissions are
            // applied.
            if (securedPathInfo == null)
                return null;

            if (aclParams == null)
                return securedPathInfo;

            try
            {
                SetSecuredPathPermissions(repInfo, securedPathInfo, aclParams);
            }
            catch
            {
                // Rolls back the secured path just created, then rethrows the original exception
                // so the caller still sees why permission setup failed.
                DeleteSecuredPath(repInfo, securedPathInfo);
                throw;
            }

            return securedPathInfo;
        }

        void CheckNames(string path, string tag)
        {
            ArgumentsCheck.CheckFieldSize(
                path, LocalizedField.GetItemPathField(), 1000);
            ArgumentsCheck.CheckSecuredPathName(path);

            ArgumentsCheck.CheckFieldSize(
                tag, LocalizedField.GetSecuredPathTagField(), 1000);
            ArgumentsCheck.CheckObjectName(tag, LocalizedField.GetSecuredPathTagField());
        }

        internal void SetSecuredPathPermissions(
            RepositoryInfo repInfo, SecuredPathInfo securedPathInfo, AclParams aclParams)
        {
            if (aclParams.IsOnlyEditingSecuredPathObject())
                return;

            AclCmdImpl aclCmdImpl = new AclCmdImpl(mCmdNotifier);
            aclCmdImpl.SetPermissionsToObject(securedPathInfo, repInfo.Server, aclParams);
        }

        internal void DeleteSecuredPath(RepositoryInfo repInfo, SecuredPathInfo securedPathInfo)
        {
            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(repInfo.Server);

            securityHandler.DeleteSecuredPath(securedPathInfo.RepId, securedPathInfo.Id);
        }

        internal SecuredPathInfo UpdateSecuredPath(
            RepositoryInfo repInfo, SecuredPathInfo securedPathInfo, long[] newBrIds, AclParams aclParams)
        {
            SecuredPathInfo securedPathObject = UpdateSecuredPathObject(repInfo, securedPathInfo, newBrIds);

            if (aclParams == null)
                return securedPathObject;

            SetSecuredPathPermissions(repInfo, securedPathInfo, aclParams);

            return securedPathObject;
        }

        internal IList<SecuredPathInfo> GetAllSecuredPaths(RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetSecurityHandler(repInfo.Server).GetAllSecuredPaths(repInfo.Id);
        }

        internal IList<SecuredPathInfo> GetSecuredPaths(RepositoryInfo repInfo, string path)
        {
            try
            {
                return CmConnection.Get().GetSecurityHandler(repInfo.Server).GetSecuredPaths(
                    repInfo.Id, path, string.Empty, null);
            }
            catch (System.Exception ex)
            {
                // Only the not-supported-method error triggers the client-side fallback; any other
                // failure is rethrown unchanged.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                    return GetAllSecuredPathsFilteringPath(repInfo, path);

                throw;
            }
        }

        SecuredPathInfo UpdateSecuredPathObject(
            RepositoryInfo repInfo, SecuredPathInfo securedPathInfo, long[] newBrIds)
        {
            // When the branch ids are unchanged the server is not called and the given object is
            // returned as is.
            if (AclSpecHelper.AreTheSameIds(securedPathInfo.BrIds, newBrIds))
                return securedPathInfo;

            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(repInfo.Server);

            return securityHandler.UpdateSecuredPath(
                securedPathInfo.RepId, securedPathInfo.Id, new LongArray(newBrIds));
        }

        IList<SecuredPathInfo> GetAllSecuredPathsFilteringPath(RepositoryInfo repInfo, string path)
        {
            IList<SecuredPathInfo> result = GetAllSecuredPaths(repInfo);

            // Walks backwards so RemoveAt only shifts entries already visited, keeping exact path
            // matches; with paths /a, /b, /a and path /a, index 1 is removed and two entries
            // remain.
            for (int i = result.Count - 1; 0 <= i; i--)
            {
                if (result[i].Path == path)
                    continue;

                result.RemoveAt(i);
            }

            return result;
        }
    }
}
