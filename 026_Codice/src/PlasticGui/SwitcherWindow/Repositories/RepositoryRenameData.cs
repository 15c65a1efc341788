/*
 * Carries the repository to rename and its new name. Result starts false, so RenameRepository does
 * nothing until a caller sets it to true.
 */
using Codice.CM.Common;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public struct RepositoryRenameData
    {
        public bool Result;

        internal RepositoryInfo RepInfo;
        internal string NewName;

        public RepositoryRenameData(RepositoryInfo repInfo, string newName)
        {
            Result = false;
            RepInfo = repInfo;
            NewName = newName;
        }
    }
}
