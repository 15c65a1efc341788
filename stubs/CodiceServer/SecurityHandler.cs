// Stand-in for the version-control server's security handler, for the stand-in server's one user: it answers that
// user's security id for the user's name and password (one-way ciphered, as the client sends it in user/password
// mode) and refuses another user or a wrong password; the server checks each call's credentials with it too (see
// StandInServer). The other calls are not served.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace CodiceServer
{
    class SecurityHandler : ISecurityHandler
    {
        internal SecurityHandler(string user, string password)
        {
            mUser = user;
            mCipheredPassword = CryptoServices.GetOneWayCipherPassword(password, false);
        }

        // The id carries the password, as the credentials the client makes of it for its next calls.
        public SEID GetSEID(string user, string password)
        {
            if (user != mUser)
                throw new CmUserUnknownException(user);

            if (password != mCipheredPassword)
                throw new CmInvalidPasswordException(user);

            return new SEID(user, false, password);
        }

        public void SetPermissions(ObjectInfo obj, SEID seid, Permissions granted, Permissions denied, Permissions overrideGranted, Permissions overrideDenied) { throw new NotSupportedException(); }
        public void RemovePermissions(ObjectInfo obj, SEID seid) { throw new NotSupportedException(); }
        public void CalculateAcl(ObjectInfo obj, out AclInfo aclInfo, out AclEntry[] calculatedPermissions, out bool bIsOwner) { throw new NotSupportedException(); }
        public void RemoveInheritance(ObjectInfo obj, bool bCopy) { throw new NotSupportedException(); }
        public void AddInheritance(ObjectInfo obj, ObjectInfo parentAclOwnerObj, bool bClearPermissions) { throw new NotSupportedException(); }
        public void ReplaceInheritance(ObjectInfo obj, ObjectInfo srcObj, ObjectInfo dstObj) { throw new NotSupportedException(); }
        public long SetOwner(ObjectInfo obj, SEID owner) { throw new NotSupportedException(); }
        public SEID GetOwner(ObjectInfo obj) { throw new NotSupportedException(); }
        public bool CheckPermission(object obj, SEID seid, Permissions permissions) { throw new NotSupportedException(); }
        public bool CheckPermission(ObjectInfo obj, SEID seid, Permissions permissions) { throw new NotSupportedException(); }
        public SecurityMember[] GetSecurityMembers(string pattern) { throw new NotSupportedException(); }
        public SecurityMember[] GetUsers(string pattern) { throw new NotSupportedException(); }
        public SecurityMember[] GetGroups(string pattern) { throw new NotSupportedException(); }
        public SecurityMember[] GetGroupMembers(string name, bool solveGroupMembersRecursively) { throw new NotSupportedException(); }
        public SecurityMember GetSecurityMemberFromName(string name) { throw new NotSupportedException(); }
        public SEID[] GetActiveUsers() { throw new NotSupportedException(); }
        public SEID[] GetInactiveUsers() { throw new NotSupportedException(); }
        public int GetMaxUserNumber() { throw new NotSupportedException(); }
        public void ActivateUser(SEID seid) { throw new NotSupportedException(); }
        public bool IsAdministrator(SEID seid) { throw new NotSupportedException(); }
        public void DeactivateUser(SEID seid) { throw new NotSupportedException(); }
        public void ChangeUserPassword(string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public OidcSignInInfo GetOidcSignInUrl(Guid state) { throw new NotSupportedException(); }
        public string GetNameFromSEID(SEID seid) { throw new NotSupportedException(); }
        public SEID GetSEIDFromName(string name, bool bIsGroup) { throw new NotSupportedException(); }
        public SecuredPathInfo CreateSecuredPath(RepId repId, string path, string tag, LongArray brIds) { throw new NotSupportedException(); }
        public SecuredPathInfo UpdateSecuredPath(RepId repId, long secPathId, LongArray brIds) { throw new NotSupportedException(); }
        public IList<SecuredPathInfo> GetSecuredPaths(RepId repId, string path, string tag, LongArray brIds) { throw new NotSupportedException(); }
        public SecuredPathInfo GetSecuredPath(RepId repId, long secPathId) { throw new NotSupportedException(); }
        public void DeleteSecuredPath(RepId repId, long secPathId) { throw new NotSupportedException(); }
        public IList<SecuredPathInfo> GetAllSecuredPaths(RepId repId) { throw new NotSupportedException(); }

        readonly string mUser;
        readonly string mCipheredPassword;
    }
}
