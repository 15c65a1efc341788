/*
 * Sets a tube user's replication permissions on a repository. It reads the repository's current
 * ACL, builds an "acl" command line for the requested access type, and lets AclParams parse it
 * into permissions to add and remove. Those changes are merged into the permission of the matching
 * ACL entry and written for the "tube:"-prefixed SEID of the user. The ACL read runs in a special
 * call context, which is restored afterwards.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;

using Codice.Client.BaseCommands.Acl;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.TubeClient
{
    internal static class TubeRepositoryAcl
    {

        const string VIEW_PERM = "view";
        const string READ_PERM = "read";
        const string PUSH_PERM = "replicatewrite";
        const string PULL_PERM = "replicateread";

        internal static void SetRepositoryReplicationPermisions(
            RepositoryInfo repInfo, 
            string user,
            string server,
            AccessType accessType)
        {
            ISecurityHandler securityHandler = CmConnection.Get().GetSecurityHandler(server);

            // The context is switched only around CalculateAcl, and the finally block restores the
            // normal context even when CalculateAcl throws.
            CmCallContext.Current.SetGetInfoSetPermissionCtx();

            AclInfo target = new AclInfo();
            target.Entries = new AclEntry[0];
            target.Inheritance = new AclInfo[0];

            AclEntry[] cloakEntries = new AclEntry[0];
            bool overridePerms;
            try
            {
                securityHandler.CalculateAcl(repInfo, out target,
                            out cloakEntries, out overridePerms);
            }
            finally
            {
                CmCallContext.Current.SetNormalCtx();
            }

            // For example Pull on repository "code" at server "srv" gives the arguments acl,
            // -allowed=-replicatewrite,+replicateread,+view,+read and rep:code@srv.
            CommandLineArguments cla = BuildCommandLineArguments(accessType, repInfo, server);
            AclParams aclParameters = CalculateAclParams(cla);

            Permission newPermission = CalculateObjectPermissions(target.Entries, aclParameters);

            SEID tubeSeid = BuildTubeSeid(user);

            securityHandler.SetPermissions(repInfo, tubeSeid,
                    newPermission.Granted, newPermission.Denied,
                    newPermission.OverrideGranted, newPermission.OverrideDenied);
        }

        internal static string GetTubeUserName(string user)
        {
            // The same "tube:" prefix is used for the SEID built below and for listing output.
            return "tube:" + user;
        }

        static CommandLineArguments BuildCommandLineArguments(
            AccessType accessType,
            RepositoryInfo repInfo,
            string server)
        {
            string[] args = new string[]
            {
                "acl",
                string.Format("-allowed={0}", GetPermissionCommandLineString(accessType)),
                string.Format("rep:{0}@{1}", repInfo.Name, server)
            };

            return new CommandLineArguments(args);
        }

        static string GetPermissionCommandLineString(AccessType accessType)
        {
            string format = string.Empty;

            // Push and Pull are combined as flags; a minus prefix removes a permission from the
            // allowed set and a plus adds it. A value matching no case leaves the format empty, so
            // the result is an empty string.
            switch (accessType)
            {
                case AccessType.None:
                {
                    format = "-{0},-{1},-{2},-{3}"; 
                    break;
                }
                case AccessType.Push:
                {
                    format = "+{0},-{1},+{2},+{3}";
                    break;
                }
                case AccessType.Pull:
                {
                    format = "-{0},+{1},+{2},+{3}";
                    break;
                }
                case AccessType.Push | AccessType.Pull:
                {
                    format = "+{0},+{1},+{2},+{3}"; 
                    break;
                }
            }

            // The arguments fill the placeholders in order: push, pull, view, read.
            return string.Format(format, PUSH_PERM, PULL_PERM, VIEW_PERM, READ_PERM);
        }

        static AclParams CalculateAclParams(CommandLineArguments cla)
        {
            AclParams aclParams = new AclParams(null, cla);
            aclParams.CalculatePermissions();
            return aclParams;
        }

        static SEID BuildTubeSeid(string user)
        {
            return new SEID(GetTubeUserName(user), false);
        }

        static Permission CalculateObjectPermissions(AclEntry[] entries, AclParams aclParams)
        {
            Permission permission = null;
            // A null entry list is treated as an empty ACL.
            if (entries == null)
                entries = new AclEntry[0];

            foreach (AclEntry entry in entries)
            {
                // The loop does not stop at a match, so the last matching entry wins.
                if (entry.Seid.Equals(aclParams.Seid))
                {
                    permission = entry.Perm;
                }
            }

            // With no matching entry the parsed changes apply to an empty permission.
            if (permission == null)
                permission = new Permission();

            // Added grants are applied before removed grants, and the same for denials.
            permission.AddGranted(aclParams.GrantedAdded);
            permission.RemoveGranted(aclParams.GrantedRemoved);
            permission.AddDenied(aclParams.DeniedAdded);
            permission.RemoveDenied(aclParams.DeniedRemoved);

            return permission;
        }
    }
}
