using System;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using System.Collections.Generic;

namespace Codice.CM.Interfaces
{
    /// <summary>
    /// Provides the methods for the ISecurity interface, defined in all 
    /// client or server items.
    /// </summary>
    public interface ISecurityHandler
    {
        /// <summary>
        /// Sets permissions to a given object. Checks if the user is the owner, an administrator,
        /// or has administration permissions to do this operation.
        /// </summary>
        /// <remarks>
        /// The application (usually the client) must set the required from the
        /// <see cref="Permissions"/> sent and removed from <paramref name="granted"/> and
        ///  <paramref name="denied"/>. Otherwise a unwanted operation could occur.
        /// </remarks>
        /// <param name="obj">
        /// Secured object to set the permissions on.
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        /// <param name="seid">
        /// Security entity (i.e. user or group) to set a permission to.
        /// </param>
        /// <param name="granted">Permissions to set a grant to</param>
        /// <param name="denied">Permissions to set a deny to</param>
        /// <param name="overrideGranted">Permissions to set an override grant to</param>
        /// <param name="overrideDenied">Permissions to set an override deny to</param>
        void SetPermissions(
            ObjectInfo obj,
            SEID seid,
            Permissions granted,
            Permissions denied,
            Permissions overrideGranted,
            Permissions overrideDenied);

        /// <summary>
        /// Removes all permissions associated with a given object for a specific
        /// security entity. 
        /// </summary>
        /// <param name="obj">
        /// Secured object to remove the permissions from.
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        /// <param name="seid">User from which the permissions will be removed.</param>
        void RemovePermissions(ObjectInfo obj, SEID seid);

        /// <summary>
        /// Calculates the permissions for a given object. 
        /// </summary>
        /// <remarks>
        /// It includes ACLs inherited from other objects. 
        /// Returns also an ACL structure with the own permissions 
        /// in the given object.
        /// </remarks>
        /// <param name="obj">
        /// Secured object to get the permissions for.
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        void CalculateAcl(
            ObjectInfo obj,
            out AclInfo aclInfo,
            out AclEntry[] calculatedPermissions,
            out bool bIsOwner);

        /// <summary>
        /// Removes inheritance from an object. Checks if the user is the owner, an administrator,
        /// or has administration permissions to do this operation.
        /// </summary>
        /// <param name="obj">
        /// Secured object to get the permissions for.
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        /// <param name="bCopy">If true, it copies all the permissions setted for an obj.
        /// Otherwise it clears all the permisions for obj</param>
        void RemoveInheritance(ObjectInfo obj, bool bCopy);

        /// <summary>
        /// Adds inheritance to an object from a parent obj. Checks if the user is the owner, an administrator,
        /// or has administration permissions to do this operation.
        /// </summary>
        /// <param name="obj">
        /// Object to inherite the parent permissions. It will have its parent Id changed.
        /// Possible types are <see cref="ItemInfo"/>.
        /// </param>
        /// <param name="parentAclOwnerObj">
        /// Object to inherit its parent permissions.
        /// Possible types are <see cref="ItemInfo"/>.
        /// </param>
        /// <param name="bClearPermissions">If true, the inherited object will lose all its entries
        /// during the inheritance operation.
        /// </param>
        void AddInheritance(
            ObjectInfo obj, ObjectInfo parentAclOwnerObj, bool bClearPermissions);

        /// <summary>
        /// Sets an inheritance on the object obj (that will lose all its permissions) to
        /// get the permissions from other object.
        /// </summary>
        /// <param name="obj">
        /// Object to remove all its permissions and to inherit the parent permissions. 
        /// It will have its parent Id changed.
        /// Possible types are <see cref="ItemInfo"/>.
        /// </param>
        /// <param name="srcObj">
        /// Object to copy the permissions from.
        /// Possible types are <see cref="ItemInfo"/>.
        /// </param>
        /// <param name="dstObj">
        /// Object to add to srcParents to inherit permissions from.
        /// Possible types are <see cref="ItemInfo"/>.
        /// </param>
        void ReplaceInheritance(
            ObjectInfo obj, ObjectInfo srcObj, ObjectInfo dstObj);

        /// <summary>
        /// Sets the owner to an existing object.
        /// </summary>
        /// <param name="obj">
        /// Object to set the owner. 
        /// Possible type is an <see cref="ItemInfo"/>.
        /// </param>
        /// <param name="owner">
        /// User to use as owner of the object.
        /// </param>
        /// <returns>
        /// Returns the Id of the permission set for the owner (and all its groups).
        /// </returns>
        long SetOwner(
            ObjectInfo obj,
            SEID owner);

        /// <summary>
        /// Gets the owner of an existing object, with the <see cref="SEID"/> 
        /// of its user.
        /// </summary>
        /// <param name="obj">
        /// Object to get the owner. 
        /// Possible type is an <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        SEID GetOwner(
            ObjectInfo obj);

        /// <summary>
        /// Checks the <see cref="Permissions"/> of an object against a given user.
        /// Saves a lot of efford if user belongs to several groups to check all ACLs in a simple call.
        /// </summary>
        /// <param name="obj">
        /// Object to check the <see cref="Permissions"/>. 
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/> or an ObjectInfo that indicated this <paramref name="seid"/> should be used as owner of the object.
        /// </param>
        /// <param name="seid">
        /// User to check the <see cref="Permissions"/> of. 
        /// </param>
        /// <param name="permissions">
        /// <see cref="Permissions"/> to be checked. 
        /// </param>
        bool CheckPermission(object obj, SEID seid, Permissions permissions);

        /// <summary>
        /// Checks the <see cref="Permissions"/> of an object against a given user.
        /// Saves a lot of efford if user belongs to several groups to check all ACLs in a simple call.
        /// This call is faster than <see cref="CheckPermission(object, SEID, Permissions)"/> but
        /// doesn't work for EnumObjectType.EnumObjectType_Repository.
        /// </summary>
        /// <param name="obj">
        /// Object to check the <see cref="Permissions"/>. 
        /// Possible types are <see cref="ItemInfo"/> or a <see cref="RepositoryInfo"/>.
        /// </param>
        /// <param name="seid">
        /// User to check the <see cref="Permissions"/> of. 
        /// </param>
        /// <param name="permissions">
        /// <see cref="Permissions"/> to be checked. 
        /// </param>
        bool CheckPermission(ObjectInfo obj, SEID seid, Permissions permissions);

        /// <summary>
        /// Looks security members up by pattern; GetUsers and GetGroups narrow the search to users
        /// or to groups.
        /// </summary>
        SecurityMember[] GetSecurityMembers(string pattern);

        /// <summary>
        /// Pattern lookup restricted to users.
        /// </summary>
        SecurityMember[] GetUsers(string pattern);

        /// <summary>
        /// Pattern lookup restricted to groups.
        /// </summary>
        SecurityMember[] GetGroups(string pattern);

        /// <summary>
        /// When solveGroupMembersRecursively is true, members of nested groups are included as
        /// well.
        /// </summary>
        SecurityMember[] GetGroupMembers(string name, bool solveGroupMembersRecursively);

        /// <summary>
        /// Resolves a single security member by name.
        /// </summary>
        SecurityMember GetSecurityMemberFromName(string name);

        /// <summary>
        /// Returns the SEIDs of the active users.
        /// </summary>
        SEID[] GetActiveUsers();

        /// <summary>
        /// Returns the SEIDs of the inactive users.
        /// </summary>
        SEID[] GetInactiveUsers();

        /// <summary>
        /// Returns the maximum number of users.
        /// </summary>
        int GetMaxUserNumber();

        /// <summary>
        /// Reverses DeactivateUser for the given SEID.
        /// </summary>
        void ActivateUser(SEID seid);

        /// <summary>
        /// Returns whether the SEID is an administrator.
        /// </summary>
        bool IsAdministrator(SEID seid);

        /// <summary>
        /// Reverses ActivateUser for the given SEID.
        /// </summary>
        void DeactivateUser(SEID seid);

        /// <summary>
        /// Requires the old password as well as the new one.
        /// </summary>
        void ChangeUserPassword(string oldPassword, string newPassword);

        /// <summary>
        /// The state Guid passed in goes into the OIDC sign-in request.
        /// </summary>
        OidcSignInInfo GetOidcSignInUrl(Guid state);

        /// <summary>
        /// Resolves a SEID from a user name and password.
        /// </summary>
        SEID GetSEID(
            string user, string password);

        /// <summary>
        /// Inverse of GetSEIDFromName.
        /// </summary>
        string GetNameFromSEID(SEID seid);

        /// <summary>
        /// bIsGroup decides whether the name is resolved as a group or as a user.
        /// </summary>
        SEID GetSEIDFromName(string name, bool bIsGroup);

        /// <summary>
        /// Creates a secured path on the given branches of the repository.
        /// </summary>
        SecuredPathInfo CreateSecuredPath(
            RepId repId, string path, string tag, LongArray brIds);

        /// <summary>
        /// Replaces the branch list of an existing secured path.
        /// </summary>
        SecuredPathInfo UpdateSecuredPath(
            RepId repId, long secPathId, LongArray brIds);

        /// <summary>
        /// Gets the all the secured paths for the specific repository
        /// or filter the secured paths with specific parameters
        /// </summary>
        /// <param name="repId">Id of the repository to get the secured paths</param>
        /// <param name="path">Path to filter the secured paths</param>
        /// <param name="tag">Tag to filter the secured paths</param>
        /// <param name="brIds">Ids of the branches to filter the secured paths</param>
        IList<SecuredPathInfo> GetSecuredPaths(
            RepId repId, string path, string tag, LongArray brIds);

        /// <summary>
        /// Gets the SecuredPath of the specific Id
        /// </summary>
        /// <param name="repId">Id of the repository owner</param>
        /// <param name="secPathId">Id of the SecuredPath to obtain</param> 
        SecuredPathInfo GetSecuredPath(
            RepId repId, long secPathId);

        /// <summary>
        /// Deletes the SecuredPath of the specific Id
        /// </summary>
        /// <param name="repId">Id of the repository owner</param>
        /// <param name="secPathId">Id of the SecuredPath to delete</param> 
        void DeleteSecuredPath(
            RepId repId, long secPathId);

        /// <summary>
        /// Gets all the SecuredPaths for a specified repository.
        /// The result also contains the SecuredPath permissions
        /// for the current logged user.
        /// </summary>
        /// <param name="repId">Id of the repository owner</param>
        IList<SecuredPathInfo> GetAllSecuredPaths(RepId repId);
    }
}
