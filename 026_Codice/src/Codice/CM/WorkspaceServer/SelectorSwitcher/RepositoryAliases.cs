/*
 * Maps repository keys of the form "name@server" to shorter display aliases and back. The
 * constructor builds one Hashtable from a list of repository infos, and both lookups read it. A
 * repository name alone serves as the alias when it is unique in the list, or when that repository
 * is on the client's default server. Otherwise the full key is used. Lookups for unknown input
 * return the input unchanged.
 */
using System.Collections;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.SelectorSwitcher
{
    public class RepositoryAliases
    {
        /// <summary>
        /// Aliases are computed once here; the list is not kept, so later changes to it or to the
        /// default server have no effect.
        /// </summary>
        public RepositoryAliases(IList reps)
        {
            mAliases = BuildAliases(reps);
        }

        /// <summary>
        /// Returns the full name@server key when the repository was not in the constructor's list.
        /// </summary>
        public string GetAliasForRepository(RepositoryInfo repInfo)
        {
            string key = GetKey(repInfo);

            if (mAliases.ContainsKey(key))
                return (string)mAliases[key];

            return key;
        }

        /// <summary>
        /// Reverse lookup: scans every entry for the key whose alias matches. The ContainsValue
        /// check skips the scan for aliases nobody has.
        /// </summary>
        public string GetRepositoryForAlias(string alias)
        {
            if (!mAliases.ContainsValue(alias))
                return alias;

            foreach (string key in mAliases.Keys)
            {
                if ((string)mAliases[key] == alias)
                    return key;
            }

            return alias;
        }

        string GetKey(RepositoryInfo repInfo)
        {
            return string.Format("{0}@{1}", repInfo.Name, repInfo.Server);
        }

        /// <summary>
        /// Example: with "code@a" and "code@b" and default server "b", at i=0 the twin at j=1 is on
        /// the default server. So "code@b" maps to "code" and "code@a" keeps "code@a"; at i=1 the
        /// key already exists and is skipped.
        /// </summary>
        Hashtable BuildAliases(IList repositories)
        {
            Hashtable result = new Hashtable();

            for (int i = 0; i < repositories.Count; i++)
            {
                RepositoryInfo repInfo = repositories[i] as RepositoryInfo;
                string repKey = GetKey(repInfo);

                // A repository that already has an entry, for example as the twin of an earlier
                // one, keeps the alias it was given.
                if (result.ContainsKey(repKey))
                    continue;

                bool bHasDuplicates = false;
                // Only the first later repository with the same name is paired; the break stops
                // the search.
                for (int j = i + 1; j < repositories.Count; j++)
                {
                    RepositoryInfo dupRepInfo = repositories[j] as RepositoryInfo;
                    string dupRepKey = GetKey(dupRepInfo);

                    if (repInfo.Name != dupRepInfo.Name)
                        continue;

                    if (repInfo.Server == ClientConfig.Get().GetDefaultServer())
                    {
                        result[repKey] = repInfo.Name;
                        result[dupRepKey] = dupRepKey;
                    }
                    else if (dupRepInfo.Server == ClientConfig.Get().GetDefaultServer())
                    {
                        result[dupRepKey] = dupRepInfo.Name;
                        result[repKey] = repKey;
                    }
                    else
                    {
                        result[repKey] = repKey;
                        result[dupRepKey] = dupRepKey;
                    }

                    bHasDuplicates = true;
                    break;
                }

                // A name with no later twin gets the short name unless an earlier entry already
                // uses that name as its alias, in which case it keeps the full key.
                if (!bHasDuplicates)
                    result[repKey] = result.ContainsValue(repInfo.Name) ? repKey : repInfo.Name;
            }

            return result;
        }

        Hashtable mAliases = null;
    }
}
