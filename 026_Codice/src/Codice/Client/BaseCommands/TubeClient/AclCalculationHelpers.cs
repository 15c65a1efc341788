/*
 * Turns repository permissions into tube access flags and fetches a repository's effective ACL
 * entries from a server through its security handler. An ACL read that fails is logged and becomes
 * a null result instead of an exception, so every caller has to check for null.
 */
using Codice.CM.Common;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.TubeClient
{
    internal static class PermissionToAccessType
    {
        internal static AccessType GetRepositoryAccessType(Permission perm)
        {
            // Each replication permission adds one flag. A permission with both replicate read and
            // replicate write gives Pull | Push, and one with neither stays None.
            AccessType type = AccessType.None;
            if (perm.Check(Permissions.replicateread))
                type |= AccessType.Pull;
            if (perm.Check(Permissions.replicatewrite))
                type |= AccessType.Push;

            return type;
        }
    }

    internal static class CalculateAcl
    {
        internal static AclEntry[] GetRepositoryAclEntries(RepositoryInfo repInfo)
        {
            // Uses the repository's own server as the place to read the ACL from.
            return GetRepositoryAclEntries(repInfo.Server, repInfo);
        }

        internal static AclEntry[] GetRepositoryAclEntries(string remoteTubeServer, RepositoryInfo repInfo)
        {
            AclEntry[] aclEntries = null;
            AclInfo parentInfo = new AclInfo();
            bool hasAcl = false;
            parentInfo.Entries = new AclEntry[0];
            parentInfo.Inheritance = new AclInfo[0];

            try
            {
                Codice.Client.Common.CmConnection.Get().GetSecurityHandler(remoteTubeServer)
                    .CalculateAcl(repInfo, out parentInfo, out aclEntries, out hasAcl);

                return aclEntries;
            }
            catch (System.Exception e)
            {
                // Only the message is logged; the caller sees null and cannot tell a failure from
                // a server that returned no entries.
                mLog.ErrorFormat("Couldn't get repository {0} ACL's at sever {1}: {2}", repInfo.Name, remoteTubeServer, e.Message);
                return null;
            }
        }

        private static ILog mLog = LogManager.GetLogger("CalculateAcl");
    }
}
