/*
 * Names of the workspace configuration directory: a default one and a production one.
 */
namespace Codice.Client.Common
{
    public static class WorkspaceConfigDir
    {
        public const string Default = ".plastic";
        public const string Production = ".bplastic";
    }
}
