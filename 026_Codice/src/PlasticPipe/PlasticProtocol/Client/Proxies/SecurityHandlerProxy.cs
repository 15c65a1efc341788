/*
 * Turns each ISecurityHandler call into a remote request. Each method fills a request message from
 * its arguments, passes it to mInvokeMethod.Invoke together with mServer and a PlasticMethods id,
 * and returns the fields of the matching response message. The server and invoker are set once in
 * the constructor and shared by every call, so calls need no particular order. GetSecurityMembers,
 * GetUsers and GetGroups send the same request type and differ only in the method id. Both
 * CheckPermission overloads throw instead of sending anything.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Utils;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class SecurityHandlerProxy : ISecurityHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// GetSEID compares both the user and the password with this exact string. Only when both
        /// match is the request rewritten to empty credentials with Version 1, so a caller wanting
        /// that request passes this constant as both arguments.
        /// </summary>
        public const string GetSeidForActiveDirectoryKey = "GetSeidForActiveDirectoryKey00404010101";

        /// <summary>
        /// Every interface method sends through this server and invoker pair. Nothing is checked
        /// for null here, so a null invoker only shows up on the first call, as a
        /// NullReferenceException from mInvokeMethod.Invoke.
        /// </summary>
        public SecurityHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The four permission sets are copied one to one into the request, without being merged or
        /// checked on the client. The VoidMessage response carries no data back, so returning
        /// normally is the only outcome the caller sees.
        /// </summary>
        void ISecurityHandler.SetPermissions(ObjectInfo obj, SEID seid, Permissions granted, Permissions denied,
            Permissions overrideGranted, Permissions overrideDenied)
        {
            SetPermissionsMessage request = new SetPermissionsMessage();
            request.ObjInfo = obj;
            request.SEID = seid;
            request.PermissionsGranted = granted;
            request.PermissionsDenied = denied;
            request.PermissionsOverrideGranted = overrideGranted;
            request.PermissionsOverrideDenied = overrideDenied;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.SetPermissions, request, response);
        }

        void ISecurityHandler.RemovePermissions(ObjectInfo obj, SEID seid)
        {
            RemovePermissionsMessage request = new RemovePermissionsMessage();
            request.ObjInfo = obj;
            request.SEID = seid;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.RemovePermissions, request, response);
        }

        /// <summary>
        /// One round trip fills all three out values. They are copied from the same response after
        /// Invoke returns, so the ACL, the calculated entries and the owner flag all describe a
        /// single server answer.
        /// </summary>
        void ISecurityHandler.CalculateAcl(ObjectInfo obj, out AclInfo aclInfo,
            out AclEntry[] calculatedPermissions, out bool bIsOwner)
        {
            CalculateAclMessage request = new CalculateAclMessage();
            request.ObjInfo = obj;

            CalculateAclResponseMessage response = new CalculateAclResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.CalculateAcl, request, response);

            aclInfo = response.AclInfo;
            calculatedPermissions = response.CalculatedPermissions;
            bIsOwner = response.IsOwner;
        }

        /// <summary>
        /// bCopy is forwarded unchanged as Copy, and the client gives it no meaning of its own.
        /// </summary>
        void ISecurityHandler.RemoveInheritance(ObjectInfo obj, bool bCopy)
        {
            RemoveInheritanceMessage request = new RemoveInheritanceMessage();
            request.ObjInfo = obj;
            request.Copy = bCopy;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.RemoveInheritance, request, response);
        }

        /// <summary>
        /// Besides the object itself, this sends the object that owns the parent ACL and the flag
        /// for clearing permissions, all unchanged.
        /// </summary>
        void ISecurityHandler.AddInheritance(ObjectInfo obj, ObjectInfo parentAclOwnerObj, bool bClearPermissions)
        {
            AddInheritanceMessage request = new AddInheritanceMessage();
            request.ObjInfo = obj;
            request.ParentAclOwnerObj = parentAclOwnerObj;
            request.ClearPermissions = bClearPermissions;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.AddInheritance, request, response);
        }

        /// <summary>
        /// Three objects go out in the request, as the target, the source and the destination, and
        /// nothing comes back in the VoidMessage.
        /// </summary>
        void ISecurityHandler.ReplaceInheritance(ObjectInfo obj, ObjectInfo srcObj, ObjectInfo dstObj)
        {
            ReplaceInheritanceMessage request = new ReplaceInheritanceMessage();
            request.ObjInfo = obj;
            request.SrcObjInfo = srcObj;
            request.DstObjInfo = dstObj;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ReplaceInheritance, request, response);
        }

        /// <summary>
        /// The long that is returned is whatever the server puts in the Int64ResponseMessage, and
        /// the client attaches no meaning to it.
        /// </summary>
        long ISecurityHandler.SetOwner(ObjectInfo obj, SEID owner)
        {
            SetOwnerMessage request = new SetOwnerMessage();
            request.ObjInfo = obj;
            request.Owner = owner;

            Int64ResponseMessage response = new Int64ResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.SetOwner, request, response);
            return response.Response;
        }

        SEID ISecurityHandler.GetOwner(ObjectInfo obj)
        {
            GetOwnerMessage request = new GetOwnerMessage();
            request.ObjInfo = obj;

            SEIDMessage response = new SEIDMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetOwner, request, response);
            return response.SEID;
        }

        /// <summary>
        /// The pattern is passed through as given, null included. Because the request type matches
        /// GetUsers and GetGroups, the PlasticMethods id alone tells the server which kind of
        /// member to match.
        /// </summary>
        SecurityMember[] ISecurityHandler.GetSecurityMembers(string pattern)
        {
            GetSecurityMembersFromPattern request = new GetSecurityMembersFromPattern();
            request.Pattern = pattern;

            SecurityMemberArrayResponseMessage response = new SecurityMemberArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSecurityMembers, request, response);
            return response.SecMemberArray;
        }

        SecurityMember[] ISecurityHandler.GetUsers(string pattern)
        {
            GetSecurityMembersFromPattern request = new GetSecurityMembersFromPattern();
            request.Pattern = pattern;

            SecurityMemberArrayResponseMessage response = new SecurityMemberArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetUsers, request, response);
            return response.SecMemberArray;
        }

        SecurityMember[] ISecurityHandler.GetGroups(string pattern)
        {
            GetSecurityMembersFromPattern request = new GetSecurityMembersFromPattern();
            request.Pattern = pattern;

            SecurityMemberArrayResponseMessage response = new SecurityMemberArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetGroups, request, response);
            return response.SecMemberArray;
        }

        /// <summary>
        /// This uses its own request type, carrying the group name and the recursion flag. It maps
        /// to PlasticMethods.GetGroupSecurityMembers rather than to a method named after this one.
        /// </summary>
        SecurityMember[] ISecurityHandler.GetGroupMembers(string name, bool solveGroupMembersRecursively)
        {
            GetGroupSecurityMembers request = new GetGroupSecurityMembers();
            request.GroupName = name;
            request.SolveGroupMembersRecursively = solveGroupMembersRecursively;

            SecurityMemberArrayResponseMessage response = new SecurityMemberArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetGroupSecurityMembers, request, response);
            return response.SecMemberArray;
        }

        SecurityMember ISecurityHandler.GetSecurityMemberFromName(string name)
        {
            GetSecurityMemberFromNameMessage request = new GetSecurityMemberFromNameMessage();
            request.Name = name;

            SecurityMemberResponseMessage response = new SecurityMemberResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSecurityMemberFromName, request, response);
            return response.SecurityMember;
        }

        /// <summary>
        /// Takes no input, so an empty VoidMessage is sent as the request. GetInactiveUsers has the
        /// same shape and differs only in the method id.
        /// </summary>
        SEID[] ISecurityHandler.GetActiveUsers()
        {
            VoidMessage request = new VoidMessage();

            SEIDArrayResponseMessage response = new SEIDArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetActiveUsers, request, response);
            return response.SEIDArray;
        }

        SEID[] ISecurityHandler.GetInactiveUsers()
        {
            VoidMessage request = new VoidMessage();

            SEIDArrayResponseMessage response = new SEIDArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetInactiveUsers, request, response);
            return response.SEIDArray;
        }

        /// <summary>
        /// Note that the method id is GetMaxUsersNumber and the response type is Int32Message,
        /// unlike the Int64 response used by SetOwner.
        /// </summary>
        int ISecurityHandler.GetMaxUserNumber()
        {
            VoidMessage request = new VoidMessage();

            Int32Message response = new Int32Message();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetMaxUsersNumber, request, response);
            return response.Int32;
        }

        /// <summary>
        /// ActivateUser, IsAdministrator and DeactivateUser all send a single SEIDMessage. Only
        /// IsAdministrator reads a value back, as a bool.
        /// </summary>
        void ISecurityHandler.ActivateUser(SEID seid)
        {
            SEIDMessage request = new SEIDMessage();
            request.SEID = seid;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ActivateUser, request, response);
        }

        bool ISecurityHandler.IsAdministrator(SEID seid)
        {
            SEIDMessage request = new SEIDMessage();
            request.SEID = seid;

            BoolResponseMessage response = new BoolResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.IsAdministrator, request, response);
            return response.Response;
        }

        void ISecurityHandler.DeactivateUser(SEID seid)
        {
            SEIDMessage request = new SEIDMessage();
            request.SEID = seid;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DeactivateUser, request, response);
        }

        /// <summary>
        /// The request names no user and carries only the old and new passwords, each passed
        /// through unchanged.
        /// </summary>
        void ISecurityHandler.ChangeUserPassword(string oldPassword, string newPassword)
        {
            ChangeUserPasswordMessage request = new ChangeUserPasswordMessage();
            request.OldPassword = oldPassword;
            request.NewPassword = newPassword;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ChangeUserPassword, request, response);
        }

        /// <summary>
        /// The caller's Guid goes out in a GuidMessage, and the sign-in info is returned exactly as
        /// the server supplies it.
        /// </summary>
        OidcSignInInfo ISecurityHandler.GetOidcSignInUrl(System.Guid state)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = state;

            OidcSignInInfoMessage response = new OidcSignInInfoMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetOidcSignInUrl, request, response);
            return response.SignInInfo;
        }

        SEID ISecurityHandler.GetSEID(string user, string password)
        {
            GetSEIDMessage request = new GetSEIDMessage();

            // Active Directory GetSeid query needs these
            // hard coded values to actually return a SEID
            if (user == GetSeidForActiveDirectoryKey &&
                password == GetSeidForActiveDirectoryKey)
            {
                // In this branch the caller's arguments are not sent at all. Both fields are
                // replaced and Version is set to 1, which the other branch does not do.
                request.User = string.Empty;
                request.Password = string.Empty;
                request.Version = 1;
            }
            else
            {
                // Ordinary credentials pass through unchanged and Version is left as the new
                // message holds it. A null user fails the == check above and lands here.
                request.User = user;
                request.Password = password;
            }

            SEIDMessage response = new SEIDMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSeid, request, response);
            return response.SEID;
        }

        /// <summary>
        /// This is the reverse of GetSEIDFromName: a SEID goes out and the name string comes back.
        /// </summary>
        string ISecurityHandler.GetNameFromSEID(SEID seid)
        {
            SEIDMessage request = new SEIDMessage();
            request.SEID = seid;

            StringMessage response = new StringMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetNameFromSeid, request, response);
            return response.Str;
        }

        /// <summary>
        /// bIsGroup is forwarded as IsGroup alongside the name, so the same name can be sent either
        /// as a user lookup or as a group lookup.
        /// </summary>
        SEID ISecurityHandler.GetSEIDFromName(string name, bool bIsGroup)
        {
            GetSEIDFromNameMessage request = new GetSEIDFromNameMessage();
            request.Name = name;
            request.IsGroup = bIsGroup;

            SEIDMessage response = new SEIDMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSeidFromName, request, response);
            return response.SEID;
        }

        /// <summary>
        /// The repository, path, tag and branch id array are forwarded as given. The returned
        /// SecuredPathInfo is the server's object, not one built from these arguments.
        /// </summary>
        SecuredPathInfo ISecurityHandler.CreateSecuredPath(RepId repId, string path, string tag,
            Codice.CM.Common.Serialization.LongArray brIds)
        {
            CreateSecuredPathMessage request = new CreateSecuredPathMessage();
            request.RepId = repId;
            request.Path = path;
            request.Tag = tag;
            request.BrIds = brIds;

            SecuredPathInfoResponseMessage response = new SecuredPathInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.CreateSecuredPath, request, response);
            return response.SecuredPathInfo;
        }

        /// <summary>
        /// Unlike CreateSecuredPath, this identifies the secured path by repository and numeric id
        /// instead of by path and tag. Only the branch ids are sent as new data.
        /// </summary>
        SecuredPathInfo ISecurityHandler.UpdateSecuredPath(RepId repId, long secPathId,
            Codice.CM.Common.Serialization.LongArray brIds)
        {
            UpdateSecuredPathMessage request = new UpdateSecuredPathMessage();
            request.RepId = repId;
            request.SecuredPathId = secPathId;
            request.BrIds = brIds;

            SecuredPathInfoResponseMessage response = new SecuredPathInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.UpdateSecuredPath, request, response);
            return response.SecuredPathInfo;
        }

        /// <summary>
        /// Sends the same four fields as CreateSecuredPath, but as a query, and returns the
        /// server's list as it arrives.
        /// </summary>
        System.Collections.Generic.IList<SecuredPathInfo> ISecurityHandler.GetSecuredPaths(
            RepId repId, string path, string tag, Codice.CM.Common.Serialization.LongArray brIds)
        {
            GetSecuredPathsMessage request = new GetSecuredPathsMessage();
            request.RepId = repId;
            request.Path = path;
            request.Tag = tag;
            request.BrIds = brIds;

            SecuredPathInfoListResponseMessage response = new SecuredPathInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSecuredPaths, request, response);
            return response.SecPathInfoList;
        }

        /// <summary>
        /// GetSecuredPath and DeleteSecuredPath both identify the path by repository and numeric
        /// id. Only GetSecuredPath reads anything back.
        /// </summary>
        SecuredPathInfo ISecurityHandler.GetSecuredPath(RepId repId, long secPathId)
        {
            GetSecuredPathMessage request = new GetSecuredPathMessage();
            request.RepId = repId;
            request.SecuredPathId = secPathId;

            SecuredPathInfoResponseMessage response = new SecuredPathInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetSecuredPath, request, response);
            return response.SecuredPathInfo;
        }

        void ISecurityHandler.DeleteSecuredPath(RepId repId, long secPathId)
        {
            DeleteSecuredPathMessage request = new DeleteSecuredPathMessage();
            request.RepId = repId;
            request.SecuredPathId = secPathId;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteSecuredPath, request, response);
        }

        /// <summary>
        /// Only the repository is sent, with no path, tag or branch filter.
        /// </summary>
        System.Collections.Generic.IList<SecuredPathInfo> ISecurityHandler.GetAllSecuredPaths(RepId repId)
        {
            GetAllSecuredPathsMessage request = new GetAllSecuredPathsMessage();
            request.RepId = repId;

            SecuredPathInfoListResponseMessage response = new SecuredPathInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAllSecuredPaths, request, response);
            return response.SecPathInfoList;
        }

        /// <summary>
        /// Exposes the invoker so code outside the proxy can send calls through the same channel.
        /// </summary>
        // The protocol of this client has no permission check message, and nothing in the
        // client calls it.
        bool ISecurityHandler.CheckPermission(object obj, SEID seid, Permissions permissions)
        {
            throw new System.NotSupportedException("CheckPermission");
        }

        /// <summary>
        /// The ObjectInfo overload behaves exactly like the object overload: it throws whatever the
        /// arguments are, and sends no request.
        /// </summary>
        bool ISecurityHandler.CheckPermission(ObjectInfo obj, SEID seid, Permissions permissions)
        {
            throw new System.NotSupportedException("CheckPermission");
        }

        /// <summary>
        /// Returns the same invoker reference that was passed to the constructor, not a wrapper
        /// around it.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Both fields are assigned only in the constructor, and every call made through the proxy
        /// reads them.
        /// </summary>
        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
