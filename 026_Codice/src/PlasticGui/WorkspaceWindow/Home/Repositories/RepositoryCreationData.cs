/*
 * Carries the repository name and server a user entered for a new repository; Result starts false
 * and is left for callers to set.
 */
namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public struct RepositoryCreationData
    {
        public bool Result;
        public string RepName;
        public string ServerName;

        public RepositoryCreationData(string repName, string serverName)
        {
            Result = false;
            RepName = repName;
            ServerName = serverName;
        }
    }
}
