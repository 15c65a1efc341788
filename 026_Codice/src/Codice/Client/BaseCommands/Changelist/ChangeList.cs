using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Changelist
{
    /// <summary>
    /// A changelist and the pending changes it holds.
    /// </summary>
    public class ChangeList
    {
        public ChangeList(ChangeListInfo changeListInfo)
        {
            ChangeListInfo = changeListInfo;
        }

        public ChangeListInfo ChangeListInfo;
        public List<ChangeInfo> Changes = new List<ChangeInfo>();
    }
}
