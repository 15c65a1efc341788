/*
 * Holds a branch as a serializable repository object and exposes its name, parent id and own id
 * through the IBranchNameResolverData properties, which read or write the public fields directly.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class BranchInfo : RepObjectInfo, IBranchNameResolverData
    {
        public string Name;

        /// <summary>
        /// Starts at -1, the same value as Constants.NullId, until a parent is assigned.
        /// </summary>
        public long ParentBranch = -1;

        public bool IsSmart = false;

        public long Changeset = -1;

        public BranchInfo()
        {
        }

        public BranchInfo(String BranchName)
        {
            Name = BranchName;
        }

        #region IBranchNameResolverData implementation

        public string BranchName
        {
            get { return Name; }
            set { Name = value; }
        }

        public long ParentBranchId
        {
            get { return ParentBranch; }
        }

        public long BranchId
        {
            get { return Id; }
        }

        #endregion
    }
}
