/*
 * Picks the server to propose: the explicit proposal first, then the last used server, otherwise
 * the configured one even if empty.
 */
namespace PlasticGui
{
    public static class CreateRepositoryDialogUserAssistant
    {
        public static string GetProposedServer(
            string proposedServer,
            string lastUsedServer,
            string configuredServer)
        {
            if (!string.IsNullOrEmpty(proposedServer))
                return proposedServer;

            if (!string.IsNullOrEmpty(lastUsedServer))
                return lastUsedServer;

            return configuredServer;
        }
    }
}
