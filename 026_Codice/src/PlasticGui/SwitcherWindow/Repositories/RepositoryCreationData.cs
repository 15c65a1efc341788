/*
 * Holds the name and server of a repository to create, plus a Result flag that the constructor
 * sets to false.
 */
namespace PlasticGui.SwitcherWindow.Repositories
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
