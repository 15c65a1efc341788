/*
 * Serializable record of where a revision is checked out: repository, revision, workspace and
 * workspace path, branch, and whether that workspace is the current one.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RevisionCheckoutInfo
    {
        public RepositorySpec repSpec = null;
        public RevisionInfo revInfo = null;

        public WorkspaceInfo wkInfo = null;
        public string wkPath = null;

        public BranchInfo brInfo = null;

        public bool bIsOnCurrentWorkspace = false;
    }
}
