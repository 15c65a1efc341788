/*
 * Applies access-control changes to a single object on a named server, through the security
 * handler taken from the shared connection. Setting permissions first validates the parameters. It
 * then reads the object's current ACL under a special call context and merges the requested
 * additions and removals into the existing entry for the target security identity. Finally it
 * writes that entry back and, if asked, cuts inheritance. Inheritance to a parent object can also
 * be added, with or without clearing the object's own permissions.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Acl
{
    public class AclCmdImpl : CmdImpl
    {
        public AclCmdImpl(ICmdNotifier notifier)
            : base(notifier) { }

        /// <summary>
        /// Keeps the object's own permissions by passing false as clearPermissions to the
        /// four-argument overload.
        /// </summary>
        internal void InheritFrom(
            string server,
            ObjectInfo objInfo,
            ObjectInfo parentObjInfo)
        {
            InheritFrom(server, objInfo, parentObjInfo, false);
        }

        internal void InheritFrom(
            string server,
            ObjectInfo objInfo,
            ObjectInfo parentObjInfo,
            bool clearPermissions)
        {
            ISecurityHandler handler = CmConnection.Get().GetSecurityHandler(server);
            handler.AddInheritance(objInfo, parentObjInfo, clearPermissions);
        }

        /// <summary>
        /// Validation runs before any server call, so a missing user or group, an unknown identity
        /// or missing permissions throws before anything is read or written. When OnlyCut is set,
        /// no ACL is read or written and only the two inheritance-cut flags take effect.
        /// </summary>
        internal void SetPermissionsToObject(
            ObjectInfo objInfo,
            string server,
            AclParams aclParams)
        {
            CheckValidAclParamsForSettingPermission(aclParams);

            ISecurityHandler handler = CmConnection.Get().GetSecurityHandler(server);

            // These empty defaults give aclInfo non-null Entries and Inheritance even when
            // CalculateAcl is skipped.
            AclInfo aclInfo = new AclInfo();
            aclInfo.Entries = new AclEntry[0];
            aclInfo.Inheritance = new AclInfo[0];

            AclEntry[] itemProtections = new AclEntry[0];

            // The context is reset in the finally block, so a failing CalculateAcl still restores
            // the normal context before the exception leaves this method.
            CmCallContext.Current.SetGetInfoSetPermissionCtx();
            try
            {
                if (!aclParams.OnlyCut)
                {
                    bool isProtectedFromAncestors;

                    handler.CalculateAcl(
                        objInfo,
                        out aclInfo,
                        out itemProtections,
                        out isProtectedFromAncestors);
                }
            }
            finally
            {
                CmCallContext.Current.SetNormalCtx();
            }

            if (!aclParams.OnlyCut)
            {
                Permission newPermission = CalculateObjectPermissions(
                    aclInfo.Entries, aclParams);

                handler.SetPermissions(
                    objInfo,
                    aclParams.Seid,
                    newPermission.Granted,
                    newPermission.Denied,
                    newPermission.OverrideGranted,
                    newPermission.OverrideDenied);
            }

            // The two cut flags are checked independently. CutInheritance passes true and
            // CutInheritanceNoCopy passes false; if both are set, both calls run in that order.
            if (aclParams.CutInheritance)
                handler.RemoveInheritance(objInfo, true);

            if (aclParams.CutInheritanceNoCopy)
                handler.RemoveInheritance(objInfo, false);
        }

        /// <summary>
        /// The three checks run in order, and each throws CmClientException with its own message
        /// key at the first failure. The unknown-identity error carries SeidName for the message.
        /// </summary>
        void CheckValidAclParamsForSettingPermission(AclParams aclParams)
        {
            if (!aclParams.CheckUserOrGroupSpecified())
            {
                throw new CmClientException(
                    "ERROR_ACL_NO_SUCH_USER_OR_GROUP_SPECIFIED");
            }

            if (!aclParams.CalculateSeid())
            {
                throw new CmClientException(
                    "ERROR_ACL_NO_SUCH_USER_OR_GROUP",
                    aclParams.SeidName);
            }

            if (!aclParams.CalculatePermissions())
            {
                throw new CmClientException("ERROR_ACL_NO_PERMISSIONS");
            }
        }

        /// <summary>
        /// The starting point is the last entry whose Seid equals aclParams.Seid, because later
        /// matches overwrite earlier ones, or a new Permission when none match. That entry's Perm
        /// object is then changed in place and returned. Within each of the four sets, additions
        /// are applied before removals.
        /// </summary>
        Permission CalculateObjectPermissions(
            AclEntry[] entries,
            AclParams aclParams)
        {
            Permission result = null;

            if (entries == null)
                entries = new AclEntry[0];

            foreach (AclEntry entry in entries)
            {
                if (entry.Seid.Equals(aclParams.Seid))
                {
                    result = entry.Perm;
                }
            }

            if (result == null)
                result = new Permission();

            result.AddGranted(aclParams.GrantedAdded);
            result.RemoveGranted(aclParams.GrantedRemoved);

            result.AddDenied(aclParams.DeniedAdded);
            result.RemoveDenied(aclParams.DeniedRemoved);

            result.AddOverrideGranted(aclParams.OverrideGrantedAdded);
            result.RemoveOverrideGranted(aclParams.OverrideGrantedRemoved);

            result.AddOverrideDenied(aclParams.OverrideDeniedAdded);
            result.RemoveOverrideDenied(aclParams.OverrideDeniedRemoved);

            return result;
        }
    }
}
