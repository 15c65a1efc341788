/*
 * Proposes a workspace name and path for a chosen repository while keeping whatever the user has
 * typed. RepositoryChanged strips the server part of the repository spec and derives a name and a
 * path that do not yet exist. It stores them as proposals unless the current dialog value counts
 * as edited by the user. A value counts as edited when it is non-empty and differs from the last
 * value this class generated, so the last generated values are remembered on every call. The
 * proposal getters return empty strings until RepositoryChanged has run.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.GameUI.Explorer;
using Codice.CM.Common;

namespace PlasticGui
{
    public class CreateWorkspaceDialogUserAssistant
    {
        public CreateWorkspaceDialogUserAssistant(
            string defaultWorkspace,
            WorkspaceInfo[] wkList)
        {
            mDefaultWorkspace = defaultWorkspace;
            mWorkspaceList = wkList;
        }

        /// <summary>
        /// Walks up from path to the nearest directory that exists and returns it. A null or empty
        /// path gives the home path. Climbing past the top, where GetDirectoryName returns null,
        /// gives null.
        /// </summary>
        public static string GetDefaultPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return Platform.GetHomePath();

            string result = path;
            do
            {
                if (Directory.Exists(result))
                {
                    return result;
                }

                result = Path.GetDirectoryName(result);
                if (result == null)
                {
                    break;
                }
            } while (path != Path.GetDirectoryName(path));

            return result;
        }

        public void RepositoryChanged(
            string newRepository,
            string currentWorkspaceName,
            string currentWorkspacePath)
        {
            string repSpecOnly = GetRepNameOnly(newRepository);

            UpdateWorkspaceName(repSpecOnly, currentWorkspaceName);

            UpdateWorkspacePath(repSpecOnly, currentWorkspacePath);
        }

        public static string GetNonExistingWkPath(
            string newRepository,
            string defaultWorkspace)
        {
            string validRepName = GetValidRepositoryName(newRepository);

            // Tries defaultWorkspace joined with the name first, then adds _2, _3 and so on until
            // no such directory exists. For repository "a/b" with "a-b" already present, the
            // result ends in "a-b_2".
            string proposedWkPath = Path.Combine(defaultWorkspace, validRepName);
            int versionAppend = 2;

            while (Directory.Exists(proposedWkPath))
            {
                proposedWkPath = Path.Combine(
                    defaultWorkspace, validRepName + "_" + versionAppend);
                versionAppend++;
            }
            return proposedWkPath;
        }

        public static string GetNonExistingWkName(
            string newRepository,
            WorkspaceInfo[] workspaceList)
        {
            string validRepName = GetValidRepositoryName(newRepository);

            string proposedWkName = validRepName;
            int versionAppend = 2;

            // Uses the same suffix sequence as the path. Names are checked against the known
            // workspaces with case-sensitive equality, and a null list means every name is free.
            while (WorkspaceExists(proposedWkName, workspaceList))
            {
                proposedWkName = validRepName + "_" + versionAppend;
                versionAppend++;
            }
            return proposedWkName;
        }

        string GetRepNameOnly(string repspec)
        {
            if (string.IsNullOrEmpty(repspec))
                return repspec;

            int pos = repspec.IndexOf("@");

            if (pos < 0)
                return repspec;

            // Keeps only the text before the first '@', so "repo@server" gives "repo". A spec
            // without '@' is returned unchanged.
            return repspec.Substring(0, pos);
        }

        public string GetProposedWorkspaceName()
        {
            return mProposedWorkspaceName;
        }

        public string GetProposedWorkspacePath()
        {
            return mProposedWorkspacePath;
        }

        void UpdateWorkspaceName(
            string newRepository,
            string currentWorkspaceName)
        {
            string proposedWkName = GetNonExistingWkName(
                newRepository, mWorkspaceList);

            if (IsWkNameEditedByUser(currentWorkspaceName))
                mProposedWorkspaceName = currentWorkspaceName;
            else
                mProposedWorkspaceName = proposedWkName;

            // This is recorded even when the user's value is kept, so later calls judge edits
            // against the newest generated name.
            mLastAutoWkName = proposedWkName;
        }

        void UpdateWorkspacePath(
            string newRepository,
            string currentWorkspacePath)
        {
            string proposedWkPath = GetNonExistingWkPath(newRepository, mDefaultWorkspace);

            if (IsWkPathEditedByUser(currentWorkspacePath))
                mProposedWorkspacePath = currentWorkspacePath;
            else
                mProposedWorkspacePath = proposedWkPath;

            mLastAutoWkPath = proposedWkPath;
        }

        bool IsWkNameEditedByUser(string currentWorkspaceName)
        {
            return !string.IsNullOrEmpty(currentWorkspaceName) &&
                currentWorkspaceName != mLastAutoWkName;
        }

        bool IsWkPathEditedByUser(string currentWorkspacePath)
        {
            return !string.IsNullOrEmpty(currentWorkspacePath) &&
                currentWorkspacePath != mLastAutoWkPath;
        }

        /// <summary>
        /// Both '/' and '|' become '-', so Path.Combine does not read the name as nested folders;
        /// "a/b|c" becomes "a-b-c".
        /// </summary>
        static string GetValidRepositoryName(string newRepository)
        {
            string validRepName = newRepository.Replace(
                SUBMODULE_SEPARATOR, VALID_SUBMODULE_SEPARATOR);

            validRepName = validRepName.Replace(PIPE_CHARACTER, VALID_PIPE_CHARACTER);
    
            return validRepName;
        }

        static bool WorkspaceExists(string wkName, WorkspaceInfo[] workspaceList)
        {
            if (workspaceList == null)
                return false;

            foreach (WorkspaceInfo wk in workspaceList)
            {
                if (wk.Name.Equals(wkName))
                    return true;
            }

            return false;
        }

        string mLastAutoWkName = string.Empty;
        string mLastAutoWkPath = string.Empty;

        string mProposedWorkspaceName = string.Empty;
        string mProposedWorkspacePath = string.Empty;

        WorkspaceInfo[] mWorkspaceList;
        string mDefaultWorkspace;

        const char SUBMODULE_SEPARATOR = '/';
        const char VALID_SUBMODULE_SEPARATOR = '-';
        const char PIPE_CHARACTER = '|';
        const char VALID_PIPE_CHARACTER = '-';
    }
}
