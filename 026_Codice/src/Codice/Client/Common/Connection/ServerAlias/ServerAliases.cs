/*
 * Holds the configured aliases and a separate list of currently active ones. Both lookups return
 * the first entry whose Server equals the given server, or null. ActivateAlias appends without a
 * duplicate check, and DeactivateAlias removes only the first matching occurrence.
 */
using System.Collections.Generic;
using Codice.LogWrapper;
using PlasticPipe;

namespace Codice.Client.Common.Connection.ServerAlias
{
    public class ServerAliases
    {
        /// <summary>
        /// Stores the given list by reference without copying it, so later changes to that list
        /// show in lookups.
        /// </summary>
        public static ServerAliases Create(List<ServerAlias> aliases)
        {
            return new ServerAliases()
            {
                mAliases = aliases,
            };
        }

        internal ServerAlias GetAlias(PlasticServer s)
        {
            foreach(ServerAlias alias in mAliases)
            {
                if (alias.Server.EqualsTo(s))
                    return alias;
            }

            return null;
        }

        internal ServerAlias GetActiveAlias(PlasticServer s)
        {
            foreach(ServerAlias alias in mActiveAliases)
            {
                if (alias.Server.EqualsTo(s))
                    return alias;
            }

            return null;
        }

        internal void ActivateAlias(ServerAlias alias)
        {
            mActiveAliases.Add(alias);

            mLog.InfoFormat("Activating alias {0} -> {1}",
               alias.Server.GetString(), alias.Alias.ToString());
        }

        internal void DeactivateAlias(ServerAlias alias)
        {
            mLog.InfoFormat("Deactivating alias {0} -> {1}",
                alias.Server.GetString(), alias.Alias.ToString());

            mActiveAliases.Remove(alias);
        }

        internal List<ServerAlias> mAliases = new List<ServerAlias>();
        internal List<ServerAlias> mActiveAliases = new List<ServerAlias>();

        static readonly ILog mLog = LogManager.GetLogger("CmProxy");
    }
}
