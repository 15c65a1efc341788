// Stand-in for the version-control server's security handler, for the stand-in server's one user: it answers that
// user's security id for the user's name and password (one-way ciphered, as the client sends it in user/password
// mode) and refuses another user or a wrong password; the server checks each call's credentials with it too (see
// StandInServer). The user changes its password with the old one. There are no groups; the user is listed and its
// name answers its security id (another name none). The store's repositories, branches, labels and the secured paths
// kept here carry an owner and an ACL: the entries set on the object and the ACLs it inherits. The licence calls
// (ActivateUser, DeactivateUser) and the other calls are not served.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace CodiceServer
{
    class SecurityHandler : ISecurityHandler
    {
        internal SecurityHandler(string user, string password, Store store)
        {
            mUser = user;
            mCipheredPassword = CryptoServices.GetOneWayCipherPassword(password, false);
            mStore = store;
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

        // An entry's permissions are replaced by the ones given.
        public void SetPermissions(ObjectInfo obj, SEID seid, Permissions granted, Permissions denied, Permissions overrideGranted, Permissions overrideDenied)
        {
            lock (mStore)
            {
                AclInfo acl = GetAcl(Find(obj));
                AclEntry entry = new AclEntry { Seid = seid };
                entry.Perm.AddGranted(granted);
                entry.Perm.AddDenied(denied);
                entry.Perm.AddOverrideGranted(overrideGranted);
                entry.Perm.AddOverrideDenied(overrideDenied);
                acl.Entries = acl.Entries.Where(other => !other.Seid.Equals(seid)).Concat(new[] { entry }).ToArray();
            }
        }

        // The calculated permissions are the object's own entries.
        public void CalculateAcl(ObjectInfo obj, out AclInfo aclInfo, out AclEntry[] calculatedPermissions, out bool bIsOwner)
        {
            lock (mStore)
            {
                ObjectInfo stored = Find(obj);
                aclInfo = GetAcl(stored);
                calculatedPermissions = aclInfo.Entries;
                bIsOwner = Repository.Caller().Equals(stored.Owner);
            }
        }

        // A copy keeps the inherited entries as the object's own.
        public void RemoveInheritance(ObjectInfo obj, bool bCopy)
        {
            lock (mStore)
            {
                AclInfo acl = GetAcl(Find(obj));
                if (bCopy)
                    acl.Entries = acl.Entries.Concat(acl.Inheritance.SelectMany(Inherited)).ToArray();

                acl.Inheritance = new AclInfo[0];
            }
        }

        public void AddInheritance(ObjectInfo obj, ObjectInfo parentAclOwnerObj, bool bClearPermissions)
        {
            lock (mStore)
            {
                AclInfo acl = GetAcl(Find(obj));
                if (bClearPermissions)
                    acl.Entries = new AclEntry[0];

                acl.Inheritance = acl.Inheritance.Concat(new[] { GetAcl(Find(parentAclOwnerObj)) }).ToArray();
            }
        }

        public long SetOwner(ObjectInfo obj, SEID owner)
        {
            lock (mStore)
            {
                ObjectInfo stored = Find(obj);
                stored.Owner = owner;
                return stored.FIdOwner;
            }
        }

        public void RemovePermissions(ObjectInfo obj, SEID seid) { throw new NotSupportedException(); }
        public void ReplaceInheritance(ObjectInfo obj, ObjectInfo srcObj, ObjectInfo dstObj) { throw new NotSupportedException(); }
        public SEID GetOwner(ObjectInfo obj) { throw new NotSupportedException(); }
        public bool CheckPermission(object obj, SEID seid, Permissions permissions) { throw new NotSupportedException(); }
        public bool CheckPermission(ObjectInfo obj, SEID seid, Permissions permissions) { throw new NotSupportedException(); }
        public SecurityMember[] GetSecurityMembers(string pattern)
        {
            return GetUsers(pattern);
        }

        // The user, when its name holds the pattern.
        public SecurityMember[] GetUsers(string pattern)
        {
            if (mUser.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) < 0)
                return new SecurityMember[0];

            return new[] { new SecurityMember(mUser, false) };
        }

        public SecurityMember[] GetGroups(string pattern)
        {
            return new SecurityMember[0];
        }

        public SecurityMember[] GetGroupMembers(string name, bool solveGroupMembersRecursively)
        {
            throw new CmException("UP_GROUP_NOT_EXISTS", name);
        }

        public SecurityMember GetSecurityMemberFromName(string name) { throw new NotSupportedException(); }
        public SEID[] GetActiveUsers() { throw new NotSupportedException(); }
        public SEID[] GetInactiveUsers() { throw new NotSupportedException(); }
        public int GetMaxUserNumber() { throw new NotSupportedException(); }
        public void ActivateUser(SEID seid) { throw new NotSupportedException(); }
        public bool IsAdministrator(SEID seid) { throw new NotSupportedException(); }
        public void DeactivateUser(SEID seid) { throw new NotSupportedException(); }

        // The old password comes one-way ciphered, the new one as typed.
        public void ChangeUserPassword(string oldPassword, string newPassword)
        {
            lock (mStore)
            {
                if (oldPassword != mCipheredPassword)
                    throw new CmInvalidPasswordException(mUser);

                mCipheredPassword = CryptoServices.GetOneWayCipherPassword(newPassword, false);
            }
        }

        public OidcSignInInfo GetOidcSignInUrl(Guid state) { throw new NotSupportedException(); }
        public string GetNameFromSEID(SEID seid) { throw new NotSupportedException(); }

        // None for another name or a group.
        public SEID GetSEIDFromName(string name, bool bIsGroup)
        {
            return name == mUser && !bIsGroup ? new SEID(mUser, false) : null;
        }

        public SecuredPathInfo CreateSecuredPath(RepId repId, string path, string tag, LongArray brIds)
        {
            lock (mStore)
            {
                SecuredPathInfo result = mStore.Get(repId).New(new SecuredPathInfo { Path = path, Tag = tag, BrIds = brIds.Data });
                mSecuredPaths.Add(result);
                return result;
            }
        }

        public SecuredPathInfo UpdateSecuredPath(RepId repId, long secPathId, LongArray brIds)
        {
            lock (mStore)
            {
                SecuredPathInfo result = (SecuredPathInfo)Find(new SecuredPathInfo { RepId = repId, Id = secPathId });
                result.BrIds = brIds.Data;
                return result;
            }
        }

        // Those of the path, with the tag if one is given, on each of the branches given.
        public IList<SecuredPathInfo> GetSecuredPaths(RepId repId, string path, string tag, LongArray brIds)
        {
            lock (mStore)
            {
                return mSecuredPaths.FindAll(secured => secured.RepId.Equals(repId) && secured.Path == path &&
                    (string.IsNullOrEmpty(tag) || secured.Tag == tag) &&
                    (brIds == null || brIds.Data == null || brIds.Data.All(secured.BrIds.Contains)));
            }
        }

        public void DeleteSecuredPath(RepId repId, long secPathId)
        {
            lock (mStore)
                mSecuredPaths.Remove((SecuredPathInfo)Find(new SecuredPathInfo { RepId = repId, Id = secPathId }));
        }

        public SecuredPathInfo GetSecuredPath(RepId repId, long secPathId) { throw new NotSupportedException(); }
        public IList<SecuredPathInfo> GetAllSecuredPaths(RepId repId) { throw new NotSupportedException(); }

        // The store's own object for the one the client sent: a repository, or a branch, label or secured path of
        // one.
        ObjectInfo Find(ObjectInfo obj)
        {
            RepositoryInfo repInfo = obj as RepositoryInfo;
            if (repInfo != null)
                return mStore.Get(repInfo.Id).Info;

            RepObjectInfo repObj = (RepObjectInfo)obj;
            Repository repository = mStore.Get(repObj.RepId);
            RepObjectInfo result = repository.Branches.Cast<RepObjectInfo>().Concat(repository.Labels)
                .Concat(mSecuredPaths.Where(path => path.RepId.Equals(repObj.RepId)))
                .FirstOrDefault(other => other.Id == repObj.Id);
            if (result == null)
                throw new CmException("CANT_LOCATE_OBJECT_IN_REP", repObj.Id);

            return result;
        }

        // The object's ACL, made empty on first use.
        AclInfo GetAcl(ObjectInfo obj)
        {
            AclInfo result;
            if (mAcls.TryGetValue(obj.FIdAcl, out result))
                return result;

            obj.FIdAcl = mAcls.Count + 1;
            result = new AclInfo { AclId = obj.FIdAcl, CreatorObject = obj, Entries = new AclEntry[0], Inheritance = new AclInfo[0] };
            mAcls.Add(obj.FIdAcl, result);
            return result;
        }

        // The entries of an inherited ACL and of those it inherits.
        static IEnumerable<AclEntry> Inherited(AclInfo acl)
        {
            return acl.Entries.Concat(acl.Inheritance.SelectMany(Inherited));
        }

        readonly string mUser;
        string mCipheredPassword;
        readonly Store mStore;
        readonly Dictionary<long, AclInfo> mAcls = new Dictionary<long, AclInfo>();
        readonly List<SecuredPathInfo> mSecuredPaths = new List<SecuredPathInfo>();
    }
}
