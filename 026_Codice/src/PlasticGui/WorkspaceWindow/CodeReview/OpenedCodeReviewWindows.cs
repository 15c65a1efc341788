/*
 * Tracks open code review windows so they can be refreshed when a repository's working branch
 * changes. Add and Remove lock the list: adding a window twice and removing one that is absent
 * both do nothing. Update asks each window whether the given repository and branch concern it and
 * refreshes only those. An exception from one window is logged and the remaining windows are still
 * processed.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.CodeReview
{
    public class OpenedCodeReviewWindows
    {
        public OpenedCodeReviewWindows()
        {
            mCodeReviewWindows =
                new List<IRefreshableCodeReviewWindow>();
        }

        public void Add(IRefreshableCodeReviewWindow codeReviewWindow)
        {
            lock (mCodeReviewWindows)
            {
                if (mCodeReviewWindows.Contains(codeReviewWindow))
                    return;

                mCodeReviewWindows.Add(codeReviewWindow);
            }
        }

        public void Update(
            RepositorySpec repSpec,
            long workingBrId,
            bool areChangeRequestsApplied)
        {
            foreach (IRefreshableCodeReviewWindow window in mCodeReviewWindows)
            {
                try
                {
                    // Each window decides for itself whether this repository and branch affect it.
                    if (!window.NeedsToBeUpdated(repSpec, workingBrId))
                        continue;

                    window.Update(areChangeRequestsApplied);
                }
                catch (System.Exception ex)
                {
                    ExceptionsHandler.LogException(
                        "OpenedCodeReviewWindows", ex);
                }
            }
        }

        public void Remove(IRefreshableCodeReviewWindow codeReviewWindow)
        {
            lock (mCodeReviewWindows)
            {
                if (!mCodeReviewWindows.Contains(codeReviewWindow))
                    return;

                mCodeReviewWindows.Remove(codeReviewWindow);
            }
        }

        /// <summary>
        /// Implemented by review windows: NeedsToBeUpdated filters them by repository and branch,
        /// and Update refreshes with the change-requests flag.
        /// </summary>
        public interface IRefreshableCodeReviewWindow
        {
            bool NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId);
            void Update(bool areChangeRequestsApplied);
        }

        List<IRefreshableCodeReviewWindow> mCodeReviewWindows;
    }
}
