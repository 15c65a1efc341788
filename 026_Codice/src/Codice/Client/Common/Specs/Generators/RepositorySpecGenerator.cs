/*
 * Parses rep:name[@[repserver:]server] into a RepositorySpec, filling in the default server when
 * none is given and returning null when the text is malformed. ParseRepositoryName isolates the
 * name, and TryParseSpec then treats whatever follows the name and one separator as the server,
 * dropping a "repserver:" prefix.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    public static class RepositorySpecGenerator
    {
        public static RepositorySpec Gen(
            bool bForcePreffix,
            string spec,
            string defaultServer)
        {
            RepositorySpec repSpec = new RepositorySpec();

            if (!TryParseSpec(spec, bForcePreffix,
                out repSpec.Name,
                out repSpec.Server))
                return null;

            if (repSpec.Server == null)
                repSpec.Server = defaultServer;

            return repSpec;
        }

        static bool TryParseSpec(
            string spec, bool isPrefixRequired,
            out string repositoryName, out string repServer)
        {
            repServer = null;

            if (!SpecPreffixChecker.Check(isPrefixRequired, "rep:", ref spec) ||
                spec.Length == "rep:".Length)
            {
                repositoryName = null;
                return false;
            }

            repositoryName = ParseRepositoryName(spec);

            if (string.IsNullOrEmpty(repositoryName)) return false;

            int characterIndex = "rep:".Length + repositoryName.Length;

            // Nothing after the name, as in rep:myrep, means no server, and Gen then uses the
            // default.
            if (characterIndex == spec.Length) return true;

            characterIndex++;
            // A trailing separator with nothing after it, as in rep:myrep@, is rejected.
            if (characterIndex == spec.Length) return false;

            repServer = spec.Substring(characterIndex);

            if (repServer.StartsWith("repserver:")) repServer =
                    repServer.Substring("repserver:".Length);

            // A server text that itself starts with '@' is rejected.
            return !repServer.StartsWith("@");
        }

        static string ParseRepositoryName(string spec)
        {
            int repserverSeparatorIndex = spec.IndexOf("@repserver:");

            // For rep:myrep@repserver:localhost:8084 the separator is at 9, so the name is myrep
            // and the server is localhost:8084.
            if (repserverSeparatorIndex >= 0)
            {
                return spec.Substring(
                    "rep:".Length,
                    repserverSeparatorIndex - "rep:".Length);
            }

            repserverSeparatorIndex = spec.LastIndexOf('@');

            if (repserverSeparatorIndex < 0)
                return spec.Substring("rep:".Length);

            // Without "@repserver:", the name ends at the second-to-last '@', or at the only one:
            // rep:a@b@c gives name a and server b@c.
            int precedingRepositorySeparatorIndex = spec.LastIndexOf(
                '@',
                repserverSeparatorIndex - 1);

            int max = precedingRepositorySeparatorIndex >= 0 ?
                precedingRepositorySeparatorIndex : repserverSeparatorIndex;

            max -= "rep:".Length;

            return spec.Substring("rep:".Length, max);
        }
    }
}
