/*
 * Works out the pull and push access that one tube user has on a repository, as seen through a
 * given server. It scans that repository's ACL for an entry whose SEID data equals the user name.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.TubeClient
{
    internal static class CalculateAclsFromTube
    {
        internal static AccessType GetRepAccessTypeForTubeUser(
            string remoteTubeServer, RepositoryInfo repInfo, string user)
        {
            AclEntry entry = GetRepositoryAclEntryForUser(
                remoteTubeServer, repInfo, user);
            
            // A failed ACL read and a user with no entry both end up as None.
            if (entry == null)
                return AccessType.None;

            return PermissionToAccessType.GetRepositoryAccessType(
                entry.Perm);
        }

        static AclEntry GetRepositoryAclEntryForUser(
            string remoteTubeServer, RepositoryInfo repInfo, string user)
        {
            AclEntry[] aclEntries = CalculateAcl.GetRepositoryAclEntries(
                remoteTubeServer, repInfo);

            if (aclEntries == null)
                return null;

            // The first entry whose SEID data equals the user exactly, case included, wins; any
            // later entry for the same user is ignored.
            foreach (AclEntry entry in aclEntries)
            {
                if (entry.Seid.Data.Equals(user))
                    return entry;
            }

            return null;
        }
    }
}
