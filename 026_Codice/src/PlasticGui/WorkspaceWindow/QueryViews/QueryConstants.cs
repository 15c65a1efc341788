/*
 * Holds the query texts for the repository object views and builds the default queries, two of
 * them with a relative date clause. IsDefaultQuery tests a query against those defaults by exact
 * string equality. QuerySet keeps a duplicate-free list of queries together with a separately set
 * default query.
 */
using System;
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class QueryConstants
    {
        public const string AttributesBeginningQuery = "find attributetype";
        public const string BranchesBeginningQuery = "find branch";
        public const string ChangesetsBeginningQuery = "find changeset";
        /// <summary>
        /// {0} receives either a relative text such as OneMonthAgo or a short date from
        /// GetDateWhereClause.
        /// </summary>
        public const string DateWhereClause = "where date > '{0}'";
        public const string CodeReviewsBeginningQuery = "find reviews";
        public const string LabelsBeginningQuery = "find label";
        public const string ShelvesBeginningQuery = "find shelves";
        public const string RemovedBeginningQuery = "find removed";
        public const string RemovedWhereClaure = "where owner = 'me' and date > '{0}'";

        public const string AttributesQuery = AttributesBeginningQuery;
        public const string LabelsQuery = LabelsBeginningQuery;
        public const string BranchesQuery = BranchesBeginningQuery;
        public const string ChangesetsOnBranchQuery = "find changeset where branch='{0}' on repository '{1}'";
        public const string ReviewsQuery = "find reviews";
        public const string ShelvesQuery = "find shelves where owner = 'me'";


        public const string OneMonthAgo = "1 months ago";
        public const string HalfMonthAgo = "15 days ago";

        public static bool IsDefaultQuery(string query)
        {
            // The comparison is exact and case-sensitive, so extra spaces or a different casing
            // make a query non-default. The changeset and removed defaults are rebuilt on each
            // call.
            if (query == BranchesQuery ||
                query == AttributesQuery ||
                query == LabelsQuery ||
                query == ReviewsQuery ||
                query == ShelvesQuery ||
                query == GetChangesetsQuery() ||
                query == GetRemovedQuery())
            {
                return true;
            }

            return false;
        }

        public static string GetChangesetsQuery()
        {
            // Gives "find changeset where date > '1 months ago'".
            return string.Format("{0} {1}", ChangesetsBeginningQuery, GetChangesetsOneMonthAgoWhereClause());
        }

        public static string GetRemovedQuery()
        {
            // Gives "find removed where owner = 'me' and date > '15 days ago'".
            return string.Format("{0} {1}", RemovedBeginningQuery, GetRemovedHalfMonthAgoWhereClause());
        }

        public static string GetDateWhereClause(DateTime dateTime)
        {
            return string.Format(DateWhereClause, GetShortDateString(dateTime));
        }

        public static string GetChangesetsOneMonthAgoWhereClause()
        {
            return string.Format(DateWhereClause, OneMonthAgo);
        }

        static string GetRemovedHalfMonthAgoWhereClause()
        {
            return string.Format(RemovedWhereClaure, HalfMonthAgo);
        }

        static string GetShortDateString(DateTime dateTime)
        {
            // ToShortDateString uses the current culture, so the date text in the clause varies by
            // culture.
            return (dateTime.Date.ToShortDateString());
        }
    }

    public class QuerySet
    {
        List<string> mQueryList = new List<string>();

        public string DefaultQuery
        {
            get { return mDefaultQuery; }
            set { mDefaultQuery = value; }
        }

        public void AddQuery(string query)
        {
            // Contains is a linear, case-sensitive check, so queries differing only in case are
            // both kept. Insertion order is preserved.
            if (!mQueryList.Contains(query))
            {
                mQueryList.Add(query);
            }
        }

        public List<string> QueryList
        {
            // Returns the internal list itself, not a copy, so callers can change it without going
            // through AddQuery.
            get { return mQueryList; }
        }

        public void ResetQueryList()
        {
            mQueryList.Clear();
        }

        string mDefaultQuery;
    }
}
