/*
 * String constants for tube servers. TubePrefix is what ServerOrganizationParser checks before it
 * leaves a server unchanged.
 */
namespace Codice.CM.Common
{
    public class TubeConstants
    {
        public const string TubePrefix = "tube:";
        public const string DefaultTubeServer = "relay.example";
    }
}
