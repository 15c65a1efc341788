/*
 * Lets the user pick a match for a selected pending change and applies that match as a local
 * change. SearchMatches asks the view for the match and gathers dependency candidates of the
 * chosen match among all changes. It drops private candidates that are the selected change or lie
 * under its path, then hands both lists to ApplyLocalChangesOperation with the caller's completion
 * delegate. GetMatchDateModified supplies the date shown for a match.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class SearchMatchesOperation
    {
        /// <summary>
        /// Uses the local timestamp unless the item is missing locally and has revision info; then
        /// it prefers the workspace-local timestamp and falls back to the revision's.
        /// </summary>
        public static DateTime GetMatchDateModified(ChangeInfo match)
        {
            if (!match.LocalInfo.IsMissing ||
                match.RevInfo == null)
                return match.LocalInfo.LastModifiedUtc;

            if (match.WkLocalInfo == null)
                return match.RevInfo.UtcTimeStamp;

            return match.WkLocalInfo.UtcTimestamp;
        }

        public SearchMatchesOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow window,
            IPendingChangesView view,
            IProgressControls progressControls,
            NewIncomingChangesUpdater newIncomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mView = view;
            mProgressControls = progressControls;
            mNewIncomingChangesUpdater = newIncomingChangesUpdater;
        }

        public void SearchMatches(
            ChangeInfo selected,
            List<ChangeInfo> allChanges,
            Action<List<ChangeInfo>> endOperationDelegate)
        {
            SearchMatchesData data = mView.AskForMatches(selected.GetFullPath());

            // A false result stops here, so nothing is applied and endOperationDelegate is not
            // called.
            if (!data.Result)
                return;

            List<ChangeInfo> changesToApply = new List<ChangeInfo>();
            changesToApply.Add(data.SelectedChange);

            ApplyLocalChangesOperation applyOperation = new ApplyLocalChangesOperation(
                mWkInfo,
                mWindow,
                mView,
                mProgressControls,
                mNewIncomingChangesUpdater);

            // Candidates are computed from the chosen match, not from the selected change.
            List<ChangeInfo> changesFilteredToApply =
                ApplyChangesCandidateCalculator.GetDependenciesCandidates(changesToApply, allChanges);

            changesFilteredToApply = FilterCandidates(changesFilteredToApply, selected);

            applyOperation.ApplyLocalChanges(
                changesToApply, changesFilteredToApply, endOperationDelegate);
        }

        List<ChangeInfo> FilterCandidates(
            List<ChangeInfo> candidates, ChangeInfo selected)
        {
            List<ChangeInfo> result = new List<ChangeInfo>(candidates.Count);

            foreach (ChangeInfo candidate in candidates)
            {
                if (IsValidCandidate(candidate, selected))
                    result.Add(candidate);
            }

            return result;
        }

        bool IsValidCandidate(ChangeInfo candidate, ChangeInfo selected)
        {
            // Non-private candidates are always kept; only private ones are filtered.
            if (!candidate.IsPrivate())
                return true;

            if (candidate == selected)
                return false;

            return !PathHelper.IsContainedOn(
                candidate.GetFullPath(), selected.GetFullPath());
        }

        WorkspaceInfo mWkInfo;
        IWorkspaceWindow mWindow;
        IPendingChangesView mView;
        IProgressControls mProgressControls;
        NewIncomingChangesUpdater mNewIncomingChangesUpdater;
    }
}
