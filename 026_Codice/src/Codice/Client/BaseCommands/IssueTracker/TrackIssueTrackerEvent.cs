/*
 * Reports asynchronously which issue tracker was loaded for a repository, skipping the event when
 * the same tracker name is loaded again right after itself.
 */
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.BaseCommands.IssueTracker
{
    internal class TrackIssueTrackerEvent
    {
        internal TrackIssueTrackerEvent(RepositorySpec repSpec)
        {
            mLastIssueTrackerNameLoaded = string.Empty;
            mRepSpec = repSpec;
        }

        internal void IssueTrackerLoaded(string issueTrackerName)
        {
            if (mRepSpec == null)
                return;

            if (string.IsNullOrEmpty(issueTrackerName))
                return;

            // Only back-to-back repeats are dropped: loading A, B, A sends three events, because
            // just the last name is kept.
            if (issueTrackerName.Equals(mLastIssueTrackerNameLoaded))
                return;

            // The name is recorded before the send is queued, so a second call with the same name
            // returns at the check above.
            mLastIssueTrackerNameLoaded = issueTrackerName;

            TrackEvent.Async(
                () => GetCloudOrganization.FromRepSpec(mRepSpec),
                () => GetIssueTrackerEvent(issueTrackerName));
        }

        static EventWithExtraInfo GetIssueTrackerEvent(string issueTrackerName)
        {
            string extraData = "type=" + issueTrackerName;

            return new EventWithExtraInfo(
                EventName.PlasticConfigureIssueTracker, extraData);
        }

        internal string mLastIssueTrackerNameLoaded;
        internal RepositorySpec mRepSpec;
    }
}
