/*
 * Carries the inputs for creating a workspace: name, path, repository spec, and whether it is a
 * Gluon or a dynamic workspace, with Result starting false.
 */
namespace PlasticGui.SwitcherWindow.Workspaces
{
    public struct WorkspaceCreationData
    {
        public bool Result;
        public string WkName;
        public string WkPath;
        public string Repository;

        public bool IsGluonWorkspace;
        public bool IsDynamicWorkspace;

        public WorkspaceCreationData(
            string name, string path, string repository,
            bool bIsGluonWk, bool bIsDynamicWorkspace)
        {
            Result = false;
            WkName = name;
            WkPath = path;
            Repository = repository;
            IsGluonWorkspace = bIsGluonWk;
            IsDynamicWorkspace = bIsDynamicWorkspace;
        }
    }
}
