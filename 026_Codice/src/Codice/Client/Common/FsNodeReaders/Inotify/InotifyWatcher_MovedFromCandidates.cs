/*
 * Holds inotify MovedFrom events, keyed by cookie, until a MovedTo claims them or they age out.
 * InotifyWatcher adds a candidate on MovedFrom, takes it back with TryGetMovedFrom on MovedTo, and
 * its timer calls GetOutOfDateMovedFrom. Each call locks the dictionary because the reader thread
 * and the timer thread both use it.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders.Inotify
{
    internal class InotifyWatcher_MovedFromCandidates
    {
        /// <summary>
        /// Age in milliseconds at which a candidate counts as unmatched; InotifyWatcher also uses
        /// it as the cleaner timer's due time and period.
        /// </summary>
        internal const int OUT_OF_DATE_TICKS = 500;

        internal bool IsEmpty()
        {
            lock (mCandidates)
            {
                return mCandidates.Count == 0;
            }
        }

        internal void AddMovedFrom(InotifyEvent movedFrom)
        {
            lock (mCandidates)
            {
                // A second MovedFrom with the same cookie replaces the first instead of throwing.
                mCandidates[movedFrom.Cookie] = new MovedCandidate(movedFrom);
            }
        }

        internal bool TryGetMovedFrom(uint cookie, out InotifyEvent movedFrom)
        {
            MovedCandidate candidate;
            lock (mCandidates)
            {
                if (!mCandidates.TryGetValue(cookie, out candidate))
                {
                    movedFrom = InotifyEvent.Default;
                    return false;
                }

                // A hit removes the candidate, so each cookie pairs with at most one MovedTo.
                mCandidates.Remove(cookie);
                movedFrom = candidate.MovedFrom;
                return true;
            }
        }

        internal IList<InotifyEvent> GetOutOfDateMovedFrom()
        {
            IList<InotifyEvent> outOfDate;
            int currentTick;

            lock (mCandidates)
            {
                // Returns null rather than an empty list when nothing is stored; a non-empty store
                // can still yield an empty list.
                if (mCandidates.Count == 0)
                    return null;

                outOfDate = new List<InotifyEvent>();

                currentTick = Environment.TickCount;
                foreach (MovedCandidate candidate in mCandidates.Values)
                {
                    // Int subtraction of TickCount values keeps the age right across the counter's
                    // wraparound. Example: added at tick 1000 and checked at 1400 gives 400, so it
                    // is kept; checked at 1500 gives 500, so it is collected.
                    if (currentTick - candidate.TickCount < OUT_OF_DATE_TICKS)
                        continue;

                    mLog.DebugFormat("InotifyWatcher. MovedFrom {0} name {1} is too old ({2} ms).",
                        candidate.MovedFrom.WatchDescriptor, candidate.MovedFrom.Name,
                        currentTick - candidate.TickCount);

                    outOfDate.Add(candidate.MovedFrom);
                }

                // Removal waits until after the loop because changing a Dictionary while
                // enumerating its Values throws.
                foreach (InotifyEvent evt in outOfDate)
                    mCandidates.Remove(evt.Cookie);

                return outOfDate;
            }
        }

        internal void Clear()
        {
            lock (mCandidates)
            {
                mCandidates.Clear();
            }
        }

        class MovedCandidate
        {
            internal readonly InotifyEvent MovedFrom;
            /// <summary>
            /// Tick count at creation, the reference point for the age test in
            /// GetOutOfDateMovedFrom.
            /// </summary>
            internal readonly int TickCount;

            internal MovedCandidate(InotifyEvent mvFrom)
            {
                MovedFrom = mvFrom;
                TickCount = Environment.TickCount;
            }
        }

        Dictionary<uint, MovedCandidate> mCandidates = new Dictionary<uint, MovedCandidate>();

        static readonly ILog mLog = LogManager.GetLogger("WatcherFsNodesReader");
    }
}
