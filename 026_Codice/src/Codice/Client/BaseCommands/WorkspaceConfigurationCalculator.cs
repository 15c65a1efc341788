/*
 * Works out which object a workspace is set to, using the workspace's selector. Calculate or
 * CalculateFromSelector fills the five fields, and the getters then only read them, so a
 * calculation must run first. Label takes priority over changeset, changeset over shelve, and
 * branch is returned when the other three are empty.
 */
using Codice.Client.BaseCommands;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceConfigurationCalculator
    {
        public void Calculate(WorkspaceInfo wkInfo, bool bMachineReadable)
        {
            CalculateFromSelector(
                new BaseCommandsImpl().GetWorkspaceSelector(wkInfo),
                bMachineReadable);
        }

        internal void CalculateFromSelector(WorkspaceSelector selector, bool bMachineReadable)
        {
            // The fields are reset to empty before filling so values from a previous calculation
            // cannot leak into this one's priority checks.
            mRepository = string.Empty;
            mBranch = string.Empty;
            mLabel = string.Empty;
            mChangeset = string.Empty;
            mShelve = string.Empty;

            new BaseCommandsImpl().GetSelectorUserInformation(
                selector, ref mRepository, ref mBranch, ref mLabel, ref mChangeset, ref mShelve, bMachineReadable);
        }

        public string GetWorkingObject()
        {
            if (!string.IsNullOrEmpty(mLabel))
                return mLabel;

            if (!string.IsNullOrEmpty(mChangeset))
                return mChangeset;

            if (!string.IsNullOrEmpty(mShelve))
                return mShelve;

            return mBranch;
        }

        /// <summary>
        /// Uses the same priority order as GetWorkingObject, so the code names the kind of object
        /// that method returns. For example, with label empty and changeset set, both pick the
        /// changeset.
        /// </summary>
        public string GetWorkingModeCode()
        {
            if (!string.IsNullOrEmpty(mLabel))
                return WorkingModeCode.LABEL;

            if (!string.IsNullOrEmpty(mChangeset))
                return WorkingModeCode.CHANGESET;

            if (!string.IsNullOrEmpty(mShelve))
                return WorkingModeCode.SHELVE;

            return WorkingModeCode.BRANCH;
        }

        public string GetRepository()
        {
            return mRepository;
        }

        /// <summary>
        /// These fields stay null until a calculation runs, so GetRepository returns null before
        /// then.
        /// </summary>
        string mRepository;
        string mBranch;
        string mLabel;
        string mChangeset;
        string mShelve;
    }
}
