namespace Codice.CM.Common
{
    public static class ServerOrganizationParser
    {
        public static string GetServerWithoutOrganization(string server)
        {
            if (string.IsNullOrEmpty(server)) return server;

            if (server.StartsWith(TubeConstants.TubePrefix)) return server;

            // Uses the first '@' anywhere in the string. An '@' at or before the organization
            // start throws INVALID_SERVER_FORMAT; for example, "@host" has start 0 and '@' at 0.
            int organizationIdEnd = server.IndexOf('@');

            if (organizationIdEnd == -1) return server;

            int organizationIdStart = GetOrganizationInitialIndex(server);

            if (organizationIdStart >= organizationIdEnd)
                throw new CmException("INVALID_SERVER_FORMAT", server);

            return server.Remove(organizationIdStart, 1 + organizationIdEnd - organizationIdStart);
        }

        public static string GetOrganizationFromServer(string server)
        {
            if (string.IsNullOrEmpty(server)) return string.Empty;

            if (server.StartsWith(TubeConstants.TubePrefix)) return string.Empty;

            int organizationIdEnd = server.IndexOf('@');

            if (organizationIdEnd == -1) return string.Empty;

            int organizationIdStart = GetOrganizationInitialIndex(server);

            if (organizationIdStart >= organizationIdEnd)
                throw new CmException("INVALID_SERVER_FORMAT", server);

            // The same example yields Substring(6, 3), which is "org".
            string organization = server.Substring(
                organizationIdStart, 1 + organizationIdEnd - organizationIdStart - 1);
            return organization;
        }

        public static string AddOrganizationToServer(string server, string organization)
        {
            int initIndex = GetOrganizationInitialIndex(server);
            return server.Insert(initIndex, organization + "@");
        }

        static int GetOrganizationInitialIndex(string server)
        {
            // Returns the index just past the first "://", or 0 when there is none.
            int protoEndIndex = server.IndexOf("://");
            return protoEndIndex == -1 ? 0 : protoEndIndex + "://".Length;
        }
    }
}
