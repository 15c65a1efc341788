/*
 * Builds query strings for changesets and merges in a log range. Each query starts with its find
 * clause, then adds a range filter: an exact changeset when only an end is given and
 * FromTheBeginning is off, otherwise a date filter. Changeset queries may also get a branch
 * filter, and every query ends with the repository clause. For example, an end changeset 42 on
 * branch 7 yields "find changeset where changesetid = 42 and branch = 7 on repository
 * 'name@server'".
 */
using System.Text;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Log
{
    internal class LogQueryBuilder
    {
        RepositoryInfo mRepInfo;

        internal LogQueryBuilder(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
        }

        internal string GetChangesetsQuery(
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            StringBuilder query = new StringBuilder();

            query.Append("find changeset where");

            AddChangesetsRangeFilter(query, fromCs, toCs, options);

            // Limits results to the branch of the end changeset, or of the start one when there is
            // no end, unless AllBranches or Ancestors is set.
            if (OnlyChangesetBranch(options))
            {
                query.AppendFormat(
                    " and branch = {0}",
                    (toCs == null) ? fromCs.BranchId : toCs.BranchId);
            }

            // Must come last, because it follows all the where conditions.
            AddRepositoryClause(query);

            return query.ToString();
        }

        internal string GetMergesQuery(
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            StringBuilder query = new StringBuilder();

            query.Append("find merges where");

            AddMergeRangeFilter(query, fromCs, toCs, options);
            AddRepositoryClause(query);

            return query.ToString();
        }

        void AddMergeRangeFilter(
            StringBuilder query,
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            if (OnlyToChangeset(fromCs, toCs, options))
            {
                // Merges filter on the destination changeset rather than on changesetid.
                query.AppendFormat(
                    " dstchangeset={0}",
                    toCs.ChangesetId);

                return;
            }

            AddDateFilter(query, fromCs, toCs);
        }

        void AddChangesetsRangeFilter(
            StringBuilder query,
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            if (OnlyToChangeset(fromCs, toCs, options))
            {
                query.AppendFormat(
                    " changesetid = {0}",
                    toCs.ChangesetId);

                return;
            }

            AddDateFilter(query, fromCs, toCs);
        }

        void AddDateFilter(
            StringBuilder query,
            ChangesetInfo fromCs,
            ChangesetInfo toCs)
        {
            // With no bounds, keeps the last 30 days. The bound is local now minus 30 days,
            // truncated to midnight and written as a culture-dependent short date, so at 10:15 on
            // day N it is midnight of day N-30.
            if (fromCs == null && toCs == null)
            {
                System.DateTime lowerBoundary = System.DateTime.Now.Subtract(
                    new System.TimeSpan(30, 0, 0, 0));

                var fineLowerBoundary = lowerBoundary.Date;

                query.AppendFormat(
                        " date > '{0}'",
                        fineLowerBoundary.ToShortDateString()
                    );

                return;
            }

            if (fromCs != null && toCs != null)
            {
                // Timestamps use local time in the round-trip "O" format.
                query.AppendFormat(
                    " date between '{0}' and '{1}'",
                    fromCs.LocalTimeStamp.ToString("O"),
                    toCs.LocalTimeStamp.ToString("O"));

                return;
            }

            // At most one of these two runs, since the both-set case returned above; each gives an
            // open-ended bound.
            if (toCs != null)
            {
                query.AppendFormat(
                    " date <= '{0}'",
                    toCs.LocalTimeStamp.ToString("O"));
            }

            if (fromCs != null)
            {
                query.AppendFormat(
                    " date >= '{0}'",
                    fromCs.LocalTimeStamp.ToString("O"));
            }
        }

        void AddRepositoryClause(StringBuilder query)
        {
            query.AppendFormat(
                " on repository '{0}@{1}'",
                mRepInfo.Name, mRepInfo.Server);
        }

        bool OnlyChangesetBranch(LogOptions options)
        {
            return
                !LogOptionsChecker.IsOptionEnabled(LogOptions.AllBranches, options) &&
                !LogOptionsChecker.IsOptionEnabled(LogOptions.Ancestors, options);
        }

        bool OnlyToChangeset(
            ChangesetInfo fromCs,
            ChangesetInfo toCs,
            LogOptions options)
        {
            // FromTheBeginning must be off; when it is set, the range becomes everything up to the
            // end changeset's date.
            return fromCs == null &&
                toCs != null &&
                !LogOptionsChecker.IsOptionEnabled(LogOptions.FromTheBeginning, options);
        }
    }
}
