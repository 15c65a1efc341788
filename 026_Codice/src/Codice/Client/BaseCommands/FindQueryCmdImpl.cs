using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Find;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Runs a "find" query: the text is parsed and checked once, then, for each repository it
    /// names ("on repository 'x'" / "on repositories 'x':'y'") or else for the workspace's
    /// repository, its specs and user names are resolved against that repository and the query
    /// runs on that repository's server. The result holds one list per repository, in the order
    /// the repositories were named.
    /// </summary>
    public class FindQueryCmdImpl : CmdImpl
    {
        public FindQueryCmdImpl() : this(null, null, null)
        {
        }

        /// <summary>
        /// wkInfo may be null when every query names its repositories; dateFormat is the custom
        /// format dates in the query text are written in (null for the default ones).
        /// </summary>
        public FindQueryCmdImpl(
            WorkspaceInfo wkInfo, ICmdNotifier notifier, string dateFormat) : base(notifier)
        {
            mWkInfo = wkInfo;
            mDateFormat = dateFormat;
        }

        public QueryResult FindQuery(string stringQuery)
        {
            Query query = FindQueryParser.Parse(stringQuery, mDateFormat);

            return Run(query, stringQuery, GetRepositories(query));
        }

        /// <summary>
        /// One result per query, in the same order.
        /// </summary>
        public QueryResult[] FindQuery(string[] stringQueries)
        {
            QueryResult[] result = new QueryResult[stringQueries.Length];

            for (int i = 0; i < stringQueries.Length; i++)
                result[i] = FindQuery(stringQueries[i]);

            return result;
        }

        /// <summary>
        /// Runs on the given repository only; an "on repository" part of the text is ignored.
        /// </summary>
        public QueryResult FindQuery(RepositoryInfo repInfo, string stringQuery)
        {
            Query query = FindQueryParser.Parse(stringQuery, mDateFormat);

            return Run(query, stringQuery, new List<RepositoryInfo>() { repInfo });
        }

        static QueryResult Run(
            Query query, string stringQuery, List<RepositoryInfo> repInfos)
        {
            QueryResult result = new QueryResult();
            result.ObjectType = query.ObjectType;
            result.RepInfos = repInfos.ToArray();
            result.Result = new IList[repInfos.Count];

            for (int i = 0; i < repInfos.Count; i++)
            {
                RepositoryInfo repInfo = repInfos[i];

                // Branch, changeset, label and user values are solved in place against this
                // repository before it runs, so the same query object serves each repository
                // in turn.
                QuerySemanticManager.DoResolutionBasedInRepositoryInfo(
                    query, stringQuery,
                    new FindSpecGenerator(repInfo),
                    new FindSpecResolver(repInfo),
                    new FindSeidResolver(repInfo.Server));

                object repResult = CmConnection.Get().GetItemHandler(repInfo.Server).
                    ExecuteSimpleQuery(repInfo.Id, query);

                // Changesets, labels and revisions come in their serialized arrays.
                result.Result[i] = repResult is ChangesetExtendedInfoArray ? ((ChangesetExtendedInfoArray)repResult).Data :
                    repResult is MarkerExtendedInfoArray ? ((MarkerExtendedInfoArray)repResult).Data :
                    repResult is RevisionInfoArray ? ((RevisionInfoArray)repResult).Data : repResult as IList;
            }

            return result;
        }

        List<RepositoryInfo> GetRepositories(Query query)
        {
            List<RepositoryInfo> result = new List<RepositoryInfo>();

            if (query.Repositories != null && query.Repositories.Count > 0)
            {
                SpecGenerator specGenerator = new SpecGenerator();
                SpecResolver specResolver = new SpecResolver();

                foreach (string repository in query.Repositories)
                {
                    RepositorySpec repSpec =
                        specGenerator.GenRepositorySpec(false, repository);

                    result.Add(specResolver.GetRepInfo(repSpec));
                }

                return result;
            }

            // With no repository named, the query runs on the workspace's repository.
            if (mWkInfo == null)
                throw new CmException("FIND_NO_REPOSITORY");

            result.Add(CmConnection.Get().GetWorkspaceTreeHandler().
                GetRepositoryFromPath(mWkInfo.ClientPath));

            return result;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly string mDateFormat;
    }
}
