/*
 * Collects error lines and updated-item lines during an update. Every read and write takes the
 * same lock, and the read methods return copies, so a caller's list does not change as more lines
 * arrive.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.BaseCommands.Triggers;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class UpdateReport : TriggerManager.IUpdatedItems
    {
        /// <summary>
        /// Clears only the error list. Updated-item lines added earlier stay in place across calls.
        /// </summary>
        public void StartReport()
        {
            lock (mSyncLock)
            {
                mErrorReportList.Clear();
            }
        }

        public void AddErrorLine(ReportLine line)
        {
            lock (mSyncLock)
            {
                mErrorReportList.Add(line);
            }
        }

        public void AddUpdatedItemLine(string line)
        {
            lock (mSyncLock)
            {
                mUpdatedItemsReportList.Add(line);
            }
        }

        public bool ContainsErrors()
        {
            lock (mSyncLock)
            {
                return mErrorReportList.Count > 0;
            }
        }

        public List<ReportLine> GetErrorReport()
        {
            lock (mSyncLock)
            {
                return new List<ReportLine>(mErrorReportList);
            }
        }

        /// <summary>
        /// Explicit interface implementation, so this list is reachable only through a
        /// TriggerManager.IUpdatedItems reference.
        /// </summary>
        List<string> TriggerManager.IUpdatedItems.GetUpdatedItemsReport()
        {
            lock (mSyncLock)
            {
                return new List<string>(mUpdatedItemsReportList);
            }
        }

        List<ReportLine> mErrorReportList = new List<ReportLine>();
        List<string> mUpdatedItemsReportList = new List<string>();

        /// <summary>
        /// A single lock object guards both lists, so adding to one waits on readers of the other.
        /// </summary>
        object mSyncLock = new object();
    }
}
