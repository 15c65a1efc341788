/*
 * Proposes a name for a new xlink from the chosen repository, avoiding names that already exist on
 * disk under the parent item and keeping any name the user typed. Each RepositoryChanged call
 * recomputes the proposal and remembers the generated name, so the next call can tell a user edit
 * from its own earlier suggestion.
 */
using System.IO;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class CreateXlinkDialogUserAssistant
    {
        const char SUBMODULE_SEPARATOR = '/';

        public CreateXlinkDialogUserAssistant(string parentItemPath)
        {
            mParentItemPath = parentItemPath;
        }

        public void RepositoryChanged(string newRepository, string currentXlinkName)
        {
            UpdateXlinkName(newRepository, currentXlinkName);
        }

        public string GetProposedXlinkName()
        {
            return mProposedXlinkName;
        }

        void UpdateXlinkName(string newRepository, string currentXlinkName)
        {
            string calculatedXlinkName = GetNonExistingXlinkName(newRepository);

            // Text that is empty or equal to the last generated name counts as untouched and is
            // replaced; anything else is kept.
            if (IsXlinkNameEditedByUser(currentXlinkName))
                mProposedXlinkName = currentXlinkName;
            else
                mProposedXlinkName = calculatedXlinkName;

            // Stored even when the user's text wins, so the next comparison is against the latest
            // generated name.
            mLastAutoXlinkName = calculatedXlinkName;
        }

        string GetNonExistingXlinkName(string newRepository)
        {
            string validRepositoryName = GetValidRepositoryName(newRepository);

            // Example: repository "a/b" becomes "a-b"; if a file or directory "a-b" exists under
            // the parent, it tries "a-b_2", then "a-b_3", and so on until a free name is found.
            string existingXLinkName = validRepositoryName;
            int suffix = 2;
            while (IsNameAlreadyUsed(existingXLinkName))
            {
                existingXLinkName = validRepositoryName + "_" + suffix;
                suffix++;
            }

            return existingXLinkName;
        }

        string GetValidRepositoryName(string newRepository)
        {
            return newRepository.Replace(SUBMODULE_SEPARATOR, '-');
        }

        bool IsXlinkNameEditedByUser(string currentXlinkName)
        {
            return !string.IsNullOrEmpty(currentXlinkName)
                   && currentXlinkName != mLastAutoXlinkName;
        }

        bool IsNameAlreadyUsed(string name)
        {
            string fullPath = Path.Combine(mParentItemPath, name);
            return File.Exists(fullPath) || Directory.Exists(fullPath);
        }

        string mParentItemPath;
        string mLastAutoXlinkName = string.Empty;
        string mProposedXlinkName = string.Empty;
    }
}
