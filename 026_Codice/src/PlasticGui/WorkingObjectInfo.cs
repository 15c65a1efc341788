/*
 * Captures which branch and changeset a workspace currently has loaded, as read through
 * Plastic.API, with a shared Empty instance holding neither.
 */
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;

namespace PlasticGui
{
    public class WorkingObjectInfo
    {
        /// <summary>
        /// Returns -1 when no changeset is known, as for Empty.
        /// </summary>
        public long GetChangesetId()
        {
            if (ChangesetInfo == null)
                return -1;

            return ChangesetInfo.ChangesetId;
        }

        public BranchInfo BranchInfo { get; private set; }
        public ChangesetInfo ChangesetInfo { get; private set; }

        public static WorkingObjectInfo Calculate(WorkspaceInfo wkInfo)
        {
            WorkingObjectInfo result = new WorkingObjectInfo();
            result.BranchInfo = Plastic.API.GetWorkingBranch(wkInfo);

            // The changeset info is looked up from the loaded changeset id, so this call must come
            // first.
            long changesetId = Plastic.API.GetLoadedChangeset(wkInfo);

            result.ChangesetInfo = Plastic.API.GetChangesetInfoFromId(
                wkInfo, changesetId);

            return result;
        }

        public static WorkingObjectInfo Empty = new WorkingObjectInfo()
        {
            BranchInfo = null,
            ChangesetInfo = null
        };
    }
}
