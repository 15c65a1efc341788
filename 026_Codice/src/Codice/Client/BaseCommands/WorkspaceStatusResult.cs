/*
 * Holds the outcome of a workspace status run: the list of changes plus the time spent in each
 * phase. WorkspaceStatusTimes stores four phase durations and regroups them in derived properties:
 * Disk is getting changes, Network is downloading move candidates, and Overhead is matching plus
 * splitting. Total is the sum of all four, so it always equals Disk + Network + Overhead.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceStatusResult
    {       
        public List<ChangeInfo> Changes;
        public WorkspaceStatusTimes ExecutionTimes;
    }

    public struct WorkspaceStatusTimes
    {
        public int GettingChanges;
        public int DownloadingMovedMatchCandidates;
        public int MatchingMoved;
        public int SplittingChanges;
        public int ProcessingMoved {
            get {
                return DownloadingMovedMatchCandidates + MatchingMoved;
            }
        }
        public int Total {
            get {
                return GettingChanges + DownloadingMovedMatchCandidates + MatchingMoved + SplittingChanges;
            }
        }
        public int Disk {
            get {
                return GettingChanges;
            }
        }
        public int Network {
            get {
                return DownloadingMovedMatchCandidates;
            }
        }
        public int Overhead {
            get {
                return MatchingMoved + SplittingChanges;
            }
        }
        /// <summary>
        /// The third argument goes into MatchingMoved, not ProcessingMoved, which is computed; for
        /// (10, 5, 3, 2) ProcessingMoved is 8, Overhead 5 and Total 20.
        /// </summary>
        public WorkspaceStatusTimes(int gettingChanged, int downloadingMoveMatchCandidates, int processingMoved, int splittingChanges)
        {
            GettingChanges = gettingChanged;
            DownloadingMovedMatchCandidates = downloadingMoveMatchCandidates;
            MatchingMoved = processingMoved;
            SplittingChanges = splittingChanges;
        }

        public static WorkspaceStatusTimes Zero = new WorkspaceStatusTimes(0, 0, 0, 0);
    }

    public class ChangeInfoTestingDirectories : ChangeInfo
    {
        /// <summary>
        /// Sets only the inherited bIsEmptyDir field from the argument.
        /// </summary>
        public ChangeInfoTestingDirectories(bool bIsEmptyDir)
        {
            this.bIsEmptyDir = bIsEmptyDir;
        }
    }
}
