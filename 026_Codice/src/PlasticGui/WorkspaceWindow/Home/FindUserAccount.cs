/*
 * Picks the account that has a profile with the same name as the given server profile, and
 * otherwise falls back to the first account.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class FindUserAccount
    {
        public static UserAccount ForServerProfile(
            ServerProfile profile,
            IEnumerable<UserAccount> accounts)
        {
            if (accounts == null)
                return null;

            if (profile != null)
            {
                foreach (var account in accounts)
                {
                    foreach (var user in account.Profiles)
                    {
                        if (profile.Name.Equals(user.Name))
                            return account;
                    }
                }
            }

            // Reached with a null profile or with no name match; it returns null when the sequence
            // is empty.
            return accounts.FirstOrDefault();
        }
    }
}
