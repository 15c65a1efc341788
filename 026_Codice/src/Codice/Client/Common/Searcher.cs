/*
 * Runs one search at a time on a thread-pool thread against a pluggable ISearchProvider and
 * collects results for polling. Start stops any previous search, resets shared state and queues
 * DoSearch. The provider reports matches through NotifySearchResult and checks IsCancelled to stop
 * early. Callers poll IsRunning, drain results with GetSearchResults and read any failure from
 * GetException. mFinishedEvent is signaled while no search is active, and StopSearchAndWait waits
 * on it.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.Client.Common
{
    public class Searcher : ISearchNotifier
    {
        public bool IsCancelled()
        {
            lock (mLock)
            {
                return mIsCancelled;
            }
        }

        public void NotifySearchResult(SearchResult searchResult)
        {
            // The result list serves as its own lock, separate from mLock, so adding results does
            // not contend with status checks.
            lock (mSearchResults)
            {
                mSearchResults.Add(searchResult);
            }
        }

        public bool IsRunning()
        {
            lock (mLock)
            {
                return mIsRunning;
            }
        }

        public void SetSearchProvider(ISearchProvider provider)
        {
            // The running search is stopped before its provider is replaced.
            StopSearchAndWait();
            mProvider = provider;
        }

        public List<SearchResult> GetSearchResults()
        {
            lock (mSearchResults)
            {
                // Results are handed over and removed together, so each result is returned by only
                // one call.
                List<SearchResult> resultClone = Clone(mSearchResults);
                mSearchResults.Clear();
                return resultClone;
            }
        }

        public void Start(string searchPattern)
        {
            // A null or empty pattern, or a missing provider, makes Start do nothing and leaves
            // earlier results in place.
            if (string.IsNullOrEmpty(searchPattern))
                return;

            if (mProvider == null)
                return;

            StopSearchAndWait();

            // Set field
            mSearchPattern = searchPattern;
            SetException(null);
            lock (mSearchResults)
            {
                mSearchResults.Clear();
            }

            // The event is reset before the work item is queued, so a stop requested before it
            // starts waits for it.
            ResetEventReset();

            // Enqueue normal work item
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoSearch));
        }

        public Exception GetException()
        {
            return mException;
        }

        public void SetCancelled(bool val)
        {
            lock (mLock)
            {
                mIsCancelled = val;
            }
        }

        void DoSearch(object state)
        {
            SetIsRunning(true);
            
            try
            {
                mProvider.StartSearch(mSearchPattern, this);
            }
            catch (Exception ex)
            {
                // The exception is stored rather than rethrown, because an exception escaping a
                // thread-pool callback would end the process; callers get it from GetException.
                SetException(ex);
            }
            finally
            {
                // Signals completion in finally, so a failed search still releases
                // StopSearchAndWait.
                ResetEventSet();
                SetIsRunning(false);
            }
        }

        void ResetEventSet()
        {
            lock (mFinishedEvent)
            {
                mFinishedEvent.Set();
            }
        }

        void ResetEventReset()
        {
            lock (mFinishedEvent)
            {
                mFinishedEvent.Reset();
            }
        }

        void SetIsRunning(bool val)
        {
            lock (mLock)
            {
                mIsRunning = val;
            }
        }

        void SetException(Exception ex)
        {
            lock (mLock)
            {
                mException = ex;
            }
        }

        void StopSearchAndWait()
        {
            try
            {
                SetCancelled(true);

                // Waits at most WAIT_TIMEOUT (500 ms) for the running search to see the cancel
                // flag and finish. The flag is cleared in finally whether or not the search
                // finished.
                if (mFinishedEvent != null)
                {
                    WaitHandle.WaitAll(new WaitHandle[] { mFinishedEvent },
                                       WAIT_TIMEOUT,
                                       false);
                }
            }
            finally
            {
                SetCancelled(false);
            }
        }

        List<SearchResult> Clone(IList<SearchResult> searchResults)
        {
            List<SearchResult> searchResultsCopy = new List<SearchResult>();
            searchResultsCopy.AddRange(searchResults);
            return searchResultsCopy;
        }
        
        const int WAIT_TIMEOUT = 500;

        Exception mException;
        bool mIsRunning;
        bool mIsCancelled;
        /// <summary>
        /// Starts signaled, so a stop before any search has run returns without waiting.
        /// </summary>
        ManualResetEvent mFinishedEvent = new ManualResetEvent(true);
        string mSearchPattern;
        ISearchProvider mProvider;
        List<SearchResult> mSearchResults =
            new List<SearchResult>();
        object mLock = new object();
    }
}
