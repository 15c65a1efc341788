/*
 * Orders update report lines by the column whose localized header text was given as the key. Path,
 * severity and problem compare as case-insensitive invariant-culture text, and timestamp compares
 * by value; any other key makes all lines equal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.Update
{
    public class ReportLineComparer : IComparer<ReportLine>
    {
        string mKey;

        IComparer mTextComparer = new CaseInsensitiveComparer(CultureInfo.InvariantCulture);

        public ReportLineComparer(string key)
        {
            mKey = key;
        }

        public int Compare(ReportLine x, ReportLine y)
        {
            // Null case
            if (x == null && y == null)
                return 0;

            // When exactly one side is null the result is 1 whichever side it is, so a null first
            // argument and a null second argument both rank the first argument as greater.
            if (x == null || y == null)
                return 1;

            // The key is matched against the localized header strings each time Compare runs, so
            // it must come from the same localization the column headers use.
            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
            {
                return mTextComparer.Compare(x.ItemPath, y.ItemPath);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.SeverityColumn))
            {
                // Severity is compared by its ToString text, so the order is alphabetical rather
                // than the type's own ordering.
                return mTextComparer.Compare(x.Severity.ToString(), y.Severity.ToString());
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.TimestampColumn))
            {
                return x.TimeStamp.CompareTo(y.TimeStamp);
            }

            if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.ProblemColumn))
            {
                return mTextComparer.Compare(x.Message, y.Message);
            }
            
            return 0;
        }
    }
}
