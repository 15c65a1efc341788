using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// A changeset with the name of its branch, as the queries return it.
    /// </summary>
    [Serializable]
    public class ChangesetExtendedInfo : ChangesetInfo
    {
        public string BranchName;
    }
}
