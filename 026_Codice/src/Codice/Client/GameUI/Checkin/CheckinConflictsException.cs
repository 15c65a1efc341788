/*
 * Exception with the fixed key GAME_UI_CHECKIN_CONFLICTS_ERROR that carries the item conflicts and
 * file conflicts found during checkin, so callers can show them. It holds the lists passed in, not
 * copies.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.GameUI.Checkin
{
    public class CheckinConflictsException : CmClientException
    {
        public CheckinConflictsException(
            List<CheckinConflict> conflicts,
            List<GluonFileConflict> fileConflicts) : base("GAME_UI_CHECKIN_CONFLICTS_ERROR")
        {
            mConflicts = conflicts;
            mFileConflicts = fileConflicts;
        }

        public List<CheckinConflict> Conflicts
        {
            get { return mConflicts; }
        }

        public List<GluonFileConflict> FileConflicts
        {
            get { return mFileConflicts; }
        }

        List<CheckinConflict> mConflicts;
        List<GluonFileConflict> mFileConflicts;
    }
}
