/*
 * Serves the server side of the security remote calls by routing each method ID in a fixed range
 * to a private handler. Each handler deserializes its request from the shared reader, calls
 * finished.Notify, forwards the fields to the security handler and wraps the result in a response
 * message, or an empty VoidMessage for commands. GetSEID breaks the pattern for version 1
 * requests. It first runs an Active Directory negotiation over the same connection stream, then
 * replaces the request's user and password with the authenticated identity name and a per-process
 * random string. That negotiation goes through the injected INegotiateActiveDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Utils;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    /// <summary>
    /// Its fields are set only in the constructor, and each call builds its own message objects, so
    /// requests share no mutable state here.
    /// </summary>
    public class SecurityHandlerStub : IStub
    {
        /// <summary>
        /// Stream-level negotiation used by NegotiateActiveDirectoryWithTheClient, which calls
        /// these members in the order declared: create, authenticate, read the identity, read one
        /// byte, close.
        /// </summary>
        public interface INegotiateActiveDirectory
        {
            /// <summary>
            /// The only caller passes true for leaveInnerStreamOpen, asking that CloseStream close
            /// only the wrapper and not the connection stream.
            /// </summary>
            void CreateStream(Stream innerStream, bool leaveInnerStreamOpen);
            void AuthenticateAsServer();
            string GetRemoteIdentityName();
            /// <summary>
            /// Read after authentication; the only caller accepts the exchange only when this
            /// returns 7.
            /// </summary>
            int ReadByte();
            /// <summary>
            /// Called from a finally block once CreateStream has returned, so it runs on success
            /// and on failure.
            /// </summary>
            void CloseStream();
        }

        /// <summary>
        /// The Begin..End range is all that Handles checks, so a method in ProcessMessage's switch
        /// that falls outside it would never be routed here. The negotiation object is used only by
        /// version 1 GetSEID requests.
        /// </summary>
        internal SecurityHandlerStub(
            ISecurityHandler handler,
            INegotiateActiveDirectory negotiateActiveDirectory)
        {
            mSecurityHandler = handler;
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.SetPermissions;
            mMethodRange.End = PlasticMethods.GetAllSecuredPaths;
            mNegotiateActiveDirectory = negotiateActiveDirectory;
        }

        /// <summary>
        /// StubList.FindStub uses this to route a method ID; the answer comes from the range alone,
        /// not from the switch in ProcessMessage.
        /// </summary>
        public bool Handles(
            PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        /// <summary>
        /// An ID with no case returns null rather than throwing; reader and finished are handed on
        /// unchanged to the chosen handler.
        /// </summary>
        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            switch(method)
            {
                case PlasticMethods.SetPermissions:
                    return SetPermissions(reader, finished);
                case PlasticMethods.RemovePermissions:
                    return RemovePermissions(reader, finished);
                case PlasticMethods.CalculateAcl:
                    return CalculateAcl(reader, finished);
                case PlasticMethods.RemoveInheritance:
                    return RemoveInheritance(reader, finished);
                case PlasticMethods.AddInheritance:
                    return AddInheritance(reader, finished);
                case PlasticMethods.ReplaceInheritance:
                    return ReplaceInheritance(reader, finished);
                case PlasticMethods.SetOwner:
                    return SetOwner(reader, finished);
                case PlasticMethods.GetOwner:
                    return GetOwner(reader, finished);
                case PlasticMethods.GetSecurityMembers:
                    return GetSecurityMembers(reader, finished);
                case PlasticMethods.GetUsers:
                    return GetUsers(reader, finished);
                case PlasticMethods.GetGroups:
                    return GetGroups(reader, finished);
                case PlasticMethods.GetGroupSecurityMembers:
                    return GetGroupSecurityMembers(reader, finished);
                case PlasticMethods.GetSecurityMemberFromName:
                    return GetSecurityMemberFromName(reader, finished);
                case PlasticMethods.GetActiveUsers:
                    return GetActiveUsers(reader, finished);
                case PlasticMethods.GetInactiveUsers:
                    return GetInactiveUsers(reader, finished);
                case PlasticMethods.GetMaxUsersNumber:
                    return GetMaxUsersNumber(reader, finished);
                case PlasticMethods.ActivateUser:
                    return ActivateUser(reader, finished);
                case PlasticMethods.IsAdministrator:
                    return IsAdministrator(reader, finished);
                case PlasticMethods.DeactivateUser:
                    return DeactivateUser(reader, finished);
                case PlasticMethods.ChangeUserPassword:
                    return ChangeUserPassword(reader, finished);
                case PlasticMethods.GetOidcSignInUrl:
                    return GetOidcSignInUrl(reader, finished);
                case PlasticMethods.GetSeid:
                    return GetSEID(reader, finished);
                case PlasticMethods.GetNameFromSeid:
                    return GetNameFromSEID(reader, finished);
                case PlasticMethods.GetSeidFromName:
                    return GetSEIDFromName(reader, finished);
                case PlasticMethods.CreateSecuredPath:
                    return CreateSecuredPath(reader, finished);
                case PlasticMethods.UpdateSecuredPath:
                    return UpdateSecuredPath(reader, finished);
                case PlasticMethods.GetSecuredPaths:
                    return GetSecuredPaths(reader, finished);
                case PlasticMethods.GetSecuredPath:
                    return GetSecuredPath(reader, finished);
                case PlasticMethods.DeleteSecuredPath:
                    return DeleteSecuredPath(reader, finished);
                case PlasticMethods.GetAllSecuredPaths:
                    return GetAllSecuredPaths(reader, finished);
                default: return null;
            }
        }

        /// <summary>
        /// Every handler except GetSEID calls finished.Notify straight after Deserialize, so the
        /// request is fully read before the security handler runs.
        /// </summary>
        INetworkMessage SetPermissions(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SetPermissionsMessage message = new SetPermissionsMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.SetPermissions(
                message.ObjInfo, message.SEID,
                message.PermissionsGranted,
                message.PermissionsDenied,
                message.PermissionsOverrideGranted,
                message.PermissionsOverrideDenied);

            return new VoidMessage();
        }

        INetworkMessage RemovePermissions(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            RemovePermissionsMessage message = new RemovePermissionsMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.RemovePermissions(message.ObjInfo, message.SEID);

            return new VoidMessage();
        }

        INetworkMessage CalculateAcl(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            CalculateAclMessage message = new CalculateAclMessage();
            message.Deserialize(reader); finished.Notify();

            CalculateAclResponseMessage response = new CalculateAclResponseMessage();

            // The out arguments write directly into the response's fields, so the response goes
            // back exactly as the handler filled it, with no copy step; this requires those
            // members to be fields, not properties.
            mSecurityHandler.CalculateAcl(message.ObjInfo, 
                out response.AclInfo,
                out response.CalculatedPermissions,
                out response.IsOwner);

            return response;
        }

        INetworkMessage RemoveInheritance(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            RemoveInheritanceMessage message = new RemoveInheritanceMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.RemoveInheritance(message.ObjInfo, message.Copy);

            return new VoidMessage();
        }

        INetworkMessage AddInheritance(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            AddInheritanceMessage message = new AddInheritanceMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.AddInheritance(
                message.ObjInfo, message.ParentAclOwnerObj,
                message.ClearPermissions);

            return new VoidMessage();
        }

        INetworkMessage ReplaceInheritance(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            ReplaceInheritanceMessage message = new ReplaceInheritanceMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.ReplaceInheritance(
                message.ObjInfo, message.SrcObjInfo, message.DstObjInfo);

            return new VoidMessage();
        }

        INetworkMessage SetOwner(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SetOwnerMessage message = new SetOwnerMessage();
            message.Deserialize(reader); finished.Notify();

            // The long result is not interpreted here; it is returned in an Int64ResponseMessage.
            long result = mSecurityHandler.SetOwner(message.ObjInfo, message.Owner);

            return new Int64ResponseMessage() { Response = result };
        }

        INetworkMessage GetOwner(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetOwnerMessage message = new GetOwnerMessage();
            message.Deserialize(reader); finished.Notify();

            SEID seid = mSecurityHandler.GetOwner(message.ObjInfo);

            return new SEIDMessage() { SEID = seid };
        }

        INetworkMessage GetSecurityMembers(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // GetSecurityMembers, GetUsers and GetGroups read the same pattern request and return
            // the same array response; only the handler method differs.
            GetSecurityMembersFromPattern message = new GetSecurityMembersFromPattern();
            message.Deserialize(reader); finished.Notify();

            SecurityMember[] secmemArray = mSecurityHandler.GetSecurityMembers(message.Pattern);

            return new SecurityMemberArrayResponseMessage() { SecMemberArray = secmemArray };
        }

        INetworkMessage GetUsers(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSecurityMembersFromPattern message = new GetSecurityMembersFromPattern();
            message.Deserialize(reader); finished.Notify();

            SecurityMember[] secmemArray = mSecurityHandler.GetUsers(message.Pattern);

            return new SecurityMemberArrayResponseMessage() { SecMemberArray = secmemArray };
        }

        INetworkMessage GetGroups(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSecurityMembersFromPattern message = new GetSecurityMembersFromPattern();
            message.Deserialize(reader); finished.Notify();

            SecurityMember[] secmemArray = mSecurityHandler.GetGroups(message.Pattern);

            return new SecurityMemberArrayResponseMessage() { SecMemberArray = secmemArray };
        }

        INetworkMessage GetGroupSecurityMembers(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetGroupSecurityMembers message = new GetGroupSecurityMembers();
            message.Deserialize(reader); finished.Notify();

            SecurityMember[] secmemArray = mSecurityHandler.GetGroupMembers(
                message.GroupName, message.SolveGroupMembersRecursively);

            return new SecurityMemberArrayResponseMessage() { SecMemberArray = secmemArray };
        }

        INetworkMessage GetSecurityMemberFromName(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSecurityMemberFromNameMessage message = new GetSecurityMemberFromNameMessage();
            message.Deserialize(reader); finished.Notify();

            SecurityMember secmem = mSecurityHandler.GetSecurityMemberFromName(message.Name);

            return new SecurityMemberResponseMessage() { SecurityMember = secmem };
        }

        INetworkMessage GetActiveUsers(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // Calls with no arguments still deserialize a VoidMessage so they follow the same
            // read-then-Notify order as every other call.
            VoidMessage message = new VoidMessage();
            message.Deserialize(reader); finished.Notify();

            var users = mSecurityHandler.GetActiveUsers();

            return new SEIDArrayResponseMessage() { SEIDArray = users };
        }

        INetworkMessage GetInactiveUsers(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            VoidMessage message = new VoidMessage();
            message.Deserialize(reader); finished.Notify();

            var users = mSecurityHandler.GetInactiveUsers();

            return new SEIDArrayResponseMessage() { SEIDArray = users };
        }

        INetworkMessage GetMaxUsersNumber(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            VoidMessage message = new VoidMessage();
            message.Deserialize(reader); finished.Notify();

            int maxUsers = mSecurityHandler.GetMaxUserNumber();

            return new Int32Message() { Int32 = maxUsers };
        }

        INetworkMessage ActivateUser(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SEIDMessage message = new SEIDMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.ActivateUser(message.SEID);

            return new VoidMessage();
        }

        INetworkMessage IsAdministrator(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SEIDMessage message = new SEIDMessage();
            message.Deserialize(reader); finished.Notify();

            bool response = mSecurityHandler.IsAdministrator(message.SEID);

            return new BoolResponseMessage() { Response = response };
        }

        INetworkMessage DeactivateUser(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SEIDMessage message = new SEIDMessage();
            message.Deserialize(reader); finished.Notify();

            mSecurityHandler.DeactivateUser(message.SEID);

            return new VoidMessage();
        }

        INetworkMessage ChangeUserPassword(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            ChangeUserPasswordMessage message = new ChangeUserPasswordMessage();
            message.Deserialize(reader); finished.Notify();

            // The request carries only the old and new passwords and names no user, so the handler
            // decides whose password changes.
            mSecurityHandler.ChangeUserPassword(message.OldPassword, message.NewPassword);

            return new VoidMessage();
        }

        INetworkMessage GetOidcSignInUrl(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GuidMessage message = new GuidMessage();
            message.Deserialize(reader); finished.Notify();

            OidcSignInInfo oidcSignInfo = mSecurityHandler.GetOidcSignInUrl(message.Guid);

            return new OidcSignInInfoMessage() { SignInInfo = oidcSignInfo };
        }

        INetworkMessage GetSEID(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSEIDMessage message = new GetSEIDMessage();
            // Notify is held back here, because a version 1 negotiation keeps reading from and
            // writing to the same connection stream.
            message.Deserialize(reader);

            // For version 1 the deserialized user and password are overwritten: the user becomes
            // the identity name authenticated by the negotiation, and the password becomes
            // PasswordUsedByGetSeidWithSecureActiveDirectoryToResolveSID. Any other version passes
            // the values as sent.
            if (message.Version == 1)
            {
                message.User = NegotiateActiveDirectoryWithTheClient(
                    reader, mNegotiateActiveDirectory);
                message.Password = PasswordUsedByGetSeidWithSecureActiveDirectoryToResolveSID;
            }

            // If the negotiation throws, execution never gets here: Notify is skipped and the
            // exception leaves this method.
            finished.Notify();

            SEID seid = mSecurityHandler.GetSEID(message.User, message.Password);

            return new SEIDMessage() { SEID = seid };
        }

        INetworkMessage GetNameFromSEID(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            SEIDMessage message = new SEIDMessage();
            message.Deserialize(reader); finished.Notify();

            string userName = mSecurityHandler.GetNameFromSEID(message.SEID);

            return new StringMessage() { Str = userName };
        }

        INetworkMessage GetSEIDFromName(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSEIDFromNameMessage message = new GetSEIDFromNameMessage();
            message.Deserialize(reader); finished.Notify();

            SEID seid = mSecurityHandler.GetSEIDFromName(message.Name, message.IsGroup);

            return new SEIDMessage() { SEID = seid };
        }

        INetworkMessage CreateSecuredPath(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            CreateSecuredPathMessage message = new CreateSecuredPathMessage();
            message.Deserialize(reader); finished.Notify();

            SecuredPathInfo securedPathInfo = mSecurityHandler.CreateSecuredPath(
                message.RepId, message.Path, message.Tag, message.BrIds);

            return new SecuredPathInfoResponseMessage() { SecuredPathInfo = securedPathInfo};
        }

        INetworkMessage UpdateSecuredPath(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            UpdateSecuredPathMessage message = new UpdateSecuredPathMessage();
            message.Deserialize(reader); finished.Notify();

            SecuredPathInfo securedPathInfo = mSecurityHandler.UpdateSecuredPath(
                message.RepId, message.SecuredPathId, message.BrIds);

            return new SecuredPathInfoResponseMessage() { SecuredPathInfo = securedPathInfo };
        }

        INetworkMessage GetSecuredPaths(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSecuredPathsMessage message = new GetSecuredPathsMessage();
            message.Deserialize(reader); finished.Notify();

            // The request filters by path, tag and branch IDs, whereas GetAllSecuredPaths sends
            // only the repository ID. Both return a list response.
            IList<SecuredPathInfo> securedPathInfo = mSecurityHandler.GetSecuredPaths(
                message.RepId, message.Path, message.Tag, message.BrIds);

            return new SecuredPathInfoListResponseMessage() { SecPathInfoList = securedPathInfo };
        }

        INetworkMessage GetSecuredPath(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetSecuredPathMessage message = new GetSecuredPathMessage();
            message.Deserialize(reader); finished.Notify();

            SecuredPathInfo securedPathInfo = mSecurityHandler.GetSecuredPath(
                message.RepId, message.SecuredPathId);

            return new SecuredPathInfoResponseMessage() { SecuredPathInfo = securedPathInfo };
        }

        INetworkMessage DeleteSecuredPath(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            DeleteSecuredPathMessage message = new DeleteSecuredPathMessage();
            message.Deserialize(reader); finished.Notify();

            // The deletion answers with an empty VoidMessage; nothing about the removed path is
            // sent back.
            mSecurityHandler.DeleteSecuredPath(
                message.RepId, message.SecuredPathId);

            return new VoidMessage();
        }

        INetworkMessage GetAllSecuredPaths(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetAllSecuredPathsMessage message = new GetAllSecuredPathsMessage();
            message.Deserialize(reader); finished.Notify();

            IList<SecuredPathInfo> securedPathInfo = mSecurityHandler.GetAllSecuredPaths(
                message.RepId);

            return new SecuredPathInfoListResponseMessage() { SecPathInfoList = securedPathInfo };
        }

        /// <summary>
        /// Runs the Active Directory exchange directly on the connection's raw stream and returns
        /// the client's identity name, or throws if the trailing byte is not the expected value.
        /// </summary>
        static string NegotiateActiveDirectoryWithTheClient(
            PlasticBinaryReader reader,
            INegotiateActiveDirectory negotiateActiveDirectory)
        {
            // The writer wraps the same inner stream the reader uses, so this byte is written
            // outside any response message.
            PlasticBinaryWriter streamWriteHelper = new PlasticBinaryWriter(
                reader.GetInnerStream());

            // Byte 40 is written and flushed before the negotiate stream is created, so the client
            // receives it ahead of the authentication handshake; unflushed, it could stay buffered
            // while both sides wait.
            streamWriteHelper.WriteByte(40);
            streamWriteHelper.Flush();

            // Passing true means the finally block below closes only this negotiation wrapper.
            negotiateActiveDirectory.CreateStream(reader.GetInnerStream(), true);

            try
            {
                negotiateActiveDirectory.AuthenticateAsServer();

                string username = negotiateActiveDirectory.GetRemoteIdentityName();

                // After authentication the client must send exactly one more byte through the
                // negotiate stream; the name is returned only when that byte is 7.
                int ack = negotiateActiveDirectory.ReadByte();

                if (ack == 7)
                    return username;

                // The exception text includes the authenticated name, so it identifies whose
                // exchange sent the wrong byte.
                string message = string.Format(
                    "Received wrong sequence after negotiating the " +
                    "ActiveDirectory validation with the client. User: {0}",
                    username);

                throw new Exception(message);
            }
            finally
            {
                // Runs on success, on the wrong-byte exception and on any failure in
                // AuthenticateAsServer, so the wrapper is not left open once created.
                negotiateActiveDirectory.CloseStream();
            }
        }

        /// <summary>
        /// Receives every forwarded request; set once in the constructor.
        /// </summary>
        ISecurityHandler mSecurityHandler;

        MethodRange mMethodRange;

        /// <summary>
        /// Static, so one random GUID string is created when the type is first used and shared by
        /// every instance for the life of the process. It is public and not readonly, so other code
        /// can read or replace it.
        /// </summary>
        public static string PasswordUsedByGetSeidWithSecureActiveDirectoryToResolveSID =
            Guid.NewGuid().ToString();

        /// <summary>
        /// Used only by version 1 GetSEID requests; set once in the constructor.
        /// </summary>
        INegotiateActiveDirectory mNegotiateActiveDirectory;
    }
}
