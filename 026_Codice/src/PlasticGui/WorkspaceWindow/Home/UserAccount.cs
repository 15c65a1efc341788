/*
 * Describes a user account as a name, a type (cloud or on-premises) and its server profiles, with
 * properties derived from those profiles. The constructor replaces a null profile list with an
 * empty one, so the derived members can iterate Profiles without a null check.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Utils;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Home
{
    public class UserAccount
    {
        /// <summary>
        /// Wildcard server value; GetOrganizations skips its connection check for profiles that
        /// carry it.
        /// </summary>
        public const	string		ANY_CLOUD_SERVER = "*@cloud";

        public	enum Type
        {
            Cloud,
            OnPrem
        }

        public string UserName { get; private set; }
        public List<ServerProfile> Profiles { get; private set; }
        public Type AccountType { get; private set; }
        public bool HasLocalServer
        {
            get
            {
                foreach (ServerProfile profile in Profiles)
                {
                    if (profile.IsLocalServer())
                        return true;
                }

                return false;
            }
        }
        public bool HasClientConfProfile { get; set; }

        /// <summary>
        /// Cloud accounts report a fixed "cloud" label; on-premises ones use the first profile's
        /// server, or null when there are no profiles.
        /// </summary>
        public string Server
        {
            get
            {
                if (AccountType == Type.Cloud)
                    return "cloud";

                return Profiles.Count > 0 ? Profiles[0].Server : null;
            }
        }

        public UserAccount(
            string userName,
            List<ServerProfile> profiles,
            Type type)
        {
            UserName = userName;
            Profiles = profiles ?? new List<ServerProfile>();
            AccountType = type;
        }

        /// <summary>
        /// Examples: a cloud account user1 on servers a and b gives "user1 (a, b)"; a cloud account
        /// with no profiles gives "user1 (cloud)"; an on-premises account on srv gives "user1
        /// (srv)", or "user1 (OnPrem)" when it has no profiles.
        /// </summary>
        public override string ToString()
        {
            string accountName = UserName;

            if (AccountType == UserAccount.Type.Cloud && Profiles.Count > 0)
            {
                return accountName + " (" + string.Join(", ",
                    Profiles.Select(p => p.Server)) + ")";
            }
            else if (!string.IsNullOrEmpty(Server))
            {
                return accountName + " (" + string.Join(", ",
                    new List<string> { Server }) + ")";
            }

            return accountName + " (" + AccountType + ")";
        }
    }
}
