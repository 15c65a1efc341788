/*
 * Carries the old name, new name, parent path and directory flag used when NewNameValidation
 * checks a proposed name. OldName and IsDirectory are internal, so code outside the assembly can
 * set them only through the constructor.
 */
namespace PlasticGui.WorkspaceWindow.Items
{
    public struct NewNameData
    {
        internal string OldName;
        public string NewName;
        public string ParentPath;
        internal bool IsDirectory;

        public NewNameData(string oldName, string newName, string parentPath, bool bIsDirectory)
        {
            OldName = oldName;
            NewName = newName;
            ParentPath = parentPath;
            IsDirectory = bIsDirectory;
        }
    }
}
