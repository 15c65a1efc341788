/*
 * Pairs a server with an alias server; ServerAliasLoader builds these pairs from config lines, and
 * ServerAliases looks them up by Server.
 */
using PlasticPipe;

namespace Codice.Client.Common.Connection.ServerAlias
{
    public class ServerAlias
    {
        public ServerAlias(PlasticServer server, PlasticServer alias)
        {
            Server = server;
            Alias = alias;
        }

        internal PlasticServer Server;
        internal PlasticServer Alias;
    }
}
