/*
 * Static pass-throughs that return the item, branch, marker, attribute, replication and repository
 * handlers for a server, each fetched from CmConnection.Get() on every call with nothing cached
 * here.
 */
using Codice.CM.Interfaces;
using Codice.Client.Common;

namespace PlasticGui
{
    public class GUIConnection
    {
        /// <summary>
        /// The server string is passed through unchanged, so resolving it is left to CmConnection.
        /// </summary>
        public static IItemHandler GetItemHandler(string server)
        {
            return CmConnection.Get().GetItemHandler(server);
        }

        public static IBranchHandler GetBranchHandler(string server)
        {
            return CmConnection.Get().GetBranchHandler(server);
        }

        public static IMarkerHandler GetMarkerHandler(string server)
        {
            return CmConnection.Get().GetMarkerHandler(server);
        }

        public static IAttributeHandler GetAttributeHandler(string server)
        {
            return CmConnection.Get().GetAttributeHandler(server);
        }

        public static IReplicationHandler GetReplicationHandler(string server)
        {
            return CmConnection.Get().GetReplicationHandler(server);
        }

        public static IRepositoryHandler GetRepositoryHandler(string server)
        {
            return CmConnection.Get().GetRepositoryHandler(server);
        }
    }
}
