/*
 * Remembers which connected host names are accepted for each certificate host name, in a lazily
 * created shared instance guarded by mSyncLock. Names are compared ignoring case. An alias is
 * accepted only under the host it was added for: with the preset pair, a certificate issued to the
 * machine name is accepted when connecting to "localhost", but not the other way round.
 */
using System.Collections.Generic;

namespace PlasticPipe.Certificates
{
    public class HostAliasesAcceptedByUser
    {
        /// <summary>
        /// Instances made through this public constructor are separate from the shared one used by
        /// the static methods, and they start with no aliases.
        /// </summary>
        public HostAliasesAcceptedByUser() 
        {
        }

        internal static bool IsAlreadyAccepted(string host, string alias)
        {
            lock(mSyncLock)
            {
                return Get().IsAccepted(host, alias);
            }
        }

        public static void Add(string host, string alias)
        {
            lock(mSyncLock)
            {
                Get().AddAlias(host, alias);
            }
        }

        static HostAliasesAcceptedByUser Get()
        {
            // Get is only called inside mSyncLock, so the instance and its two preset pairs are
            // created once.
            if (mInstance == null)
            {
                mInstance = new HostAliasesAcceptedByUser();

                mInstance.AddAlias(
                    "cloud.plasticscm.com",
                    "production-plasticscm.cloudapp.net");

                mInstance.AddAlias(
                    System.Environment.MachineName,
                    "localhost");
            }

            return mInstance;
        }

        bool IsAccepted(string host, string alias)
        {
            IList<string> aliases;

            if (!mAcceptedHostAliases.TryGetValue(host, out aliases))
                return false;

            return ContainsAlias(alias, aliases);
        }

        void AddAlias(string host, string alias)
        {
            IList<string> aliases;

            if (!mAcceptedHostAliases.TryGetValue(host, out aliases))
            {
                aliases = new List<string>();
                mAcceptedHostAliases.Add(host, aliases);
            }

            // Duplicate aliases under a host are skipped, ignoring case.
            if (ContainsAlias(alias, aliases))
                return;

            aliases.Add(alias);
        }

        static bool ContainsAlias(string alias, IList<string> hostAliases)
        {
            foreach(string item in hostAliases)
            {
                if (item.Equals(alias, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keys ignore case; the aliases in each list are matched by ContainsAlias, which ignores
        /// case too.
        /// </summary>
        Dictionary<string, IList<string>> mAcceptedHostAliases =
            new Dictionary<string, IList<string>>(System.StringComparer.OrdinalIgnoreCase);

        static HostAliasesAcceptedByUser mInstance;

        static object mSyncLock = new object();
    }
}
