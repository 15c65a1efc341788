/*
 * Keeps each workspace's default query and query history for every query view, persisted through
 * the serializer. One shared instance is created on the first Get and loads all workspaces at
 * once. The workspace from the latest Get is held statically and selects which inner table every
 * later call reads and writes. Each workspace table maps a view type to a QuerySet, and every
 * change saves the whole set of tables unless the current workspace is temporary. Built-in base
 * queries per view are the fallback when no default is stored.
 */
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class ViewQueryStorer
    {
        /// <summary>
        /// The static workspace is replaced on every call, even when the instance already exists,
        /// so callers must call Get again whenever the workspace changes.
        /// </summary>
        public static ViewQueryStorer Get(WorkspaceInfo wkInfo)
        {
            // Set first: converting an old file copies its queries to this workspace.
            mWkInfo = wkInfo;

            if (mInstance == null)
            {
                mInstance = new ViewQueryStorer();
            }

            return mInstance;
        }

        //tests
        public static void Reset()
        {
            // Only the instance is cleared; the next Get reloads everything from the file.
            mInstance = null;
        }

        public void AddQuery(ViewType type, string query)
        {
            // Queries are trimmed before storing, so entries that differ only in surrounding
            // whitespace are stored as the same text.
            string trimmedQuery = query.Trim();

            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            if (querySet == null)
            {
                querySet = new QuerySet();
                // A view's first stored query also seeds its default with the base query, so the
                // default is not left empty.
                querySet.DefaultQuery = GetBaseQuery(type);
                GetWorkspaceTable().Add(type, querySet);
            }

            querySet.AddQuery(trimmedQuery);

            SaveWorkspacesTable(mSerializer, mWorkspacesTable, mWkInfo);
        }

        /// <summary>
        /// Restores a view's default to its base query. If the view has no stored set, the base
        /// query is returned without creating a set or saving.
        /// </summary>
        public string Reset(ViewType type)
        {
            InitBaseQueries();

            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            if (querySet == null)
            {
                return GetBaseQuery(type);
            }

            querySet.DefaultQuery = GetBaseQuery(type);

            SaveWorkspacesTable(mSerializer, mWorkspacesTable, mWkInfo);
            return querySet.DefaultQuery;
        }

        public string GetDefaultQuery(ViewType type)
        {
            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            // A missing set, or a set whose default is null or empty, falls back to the base
            // query.
            if ((querySet == null) || string.IsNullOrEmpty(querySet.DefaultQuery))
            {
                return GetBaseQuery(type);
            }

            return querySet.DefaultQuery;
        }

        public string GetBaseQuery(ViewType type)
        {
            string query = mBaseQueries[type] as string;

            // View types without a base query yield an empty string, never null.
            if (query == null)
                return string.Empty;

            return query;
        }

        public void SetDefaultQuery(ViewType type, string query)
        {
            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            if (querySet == null)
            {
                // Unlike AddQuery, a set created here is not seeded with the base default, because
                // the default is assigned right after.
                querySet = new QuerySet();
                GetWorkspaceTable().Add(type, querySet);
            }

            querySet.DefaultQuery = query;
            SaveWorkspacesTable(mSerializer, mWorkspacesTable, mWkInfo);
        }

        /// <summary>
        /// Clears the history but keeps the default query.
        /// </summary>
        public void ClearHistory(ViewType type)
        {
            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            if (querySet == null)
            {
                return;
            }

            querySet.ResetQueryList();

            SaveWorkspacesTable(mSerializer, mWorkspacesTable, mWkInfo);
        }

        /// <summary>
        /// Returns the default first, then the history walked from its last entry back, skipping
        /// repeats. With default "find branch" and history [q1, q2, q1], the walk sees q1, q2, q1
        /// and returns ["find branch", q1, q2].
        /// </summary>
        public string[] GetQueriesOrderedByDate(ViewType type)
        {
            QuerySet querySet = GetWorkspaceTable()[type] as QuerySet;
            if (querySet == null)
            {
                return new string[] { };
            }

            ArrayList queryList = new ArrayList();
            queryList.Add(querySet.DefaultQuery);

            for (int i = querySet.QueryList.Count - 1; i >= 0; i--)
            {
                string query = querySet.QueryList[i];
                if (!queryList.Contains(query)) queryList.Add(query);
            }

            return (string[])queryList.ToArray(typeof(string));
        }

        /// <summary>
        /// Builds a new table on each call; the constructor keeps the one used for lookups.
        /// </summary>
        Hashtable InitBaseQueries()
        {
            return new Hashtable(){
                {ViewType.BranchesView, "find branch" },
                {ViewType.ChangesetsView, QueryConstants.GetChangesetsQuery()},
                {ViewType.LabelsView, "find label" },
                {ViewType.ShelvesView, "find shelves where owner = 'me'" },
                {ViewType.UndeleteView, QueryConstants.GetRemovedQuery()},
                {ViewType.AttributesView, "find attributetype" },
                {ViewType.ReviewsView, "find reviews" }
            };
        }

        Hashtable GetWorkspaceTable()
        {
            // A workspace seen for the first time gets an empty table in memory; it reaches the
            // file only with the next saved change.
            if (!mWorkspacesTable.ContainsKey(mWkInfo.Id))
                mWorkspacesTable.Add(mWkInfo.Id, new Hashtable());

            return mWorkspacesTable[mWkInfo.Id] as Hashtable;
        }

        /// <summary>
        /// Only the current workspace receives preferences converted from the older file format.
        /// </summary>
        IList GetWorkspacesForCurrentSession()
        {
            IList workspaces = new ArrayList();
            workspaces.Add(mWkInfo);
            return workspaces;
        }

        ViewQueryStorer()
        {
            mSerializer = new ViewStoredQuerySetSerializer();

            // The file is converted before loading, so Load always reads the per-workspace format,
            // and the conversion relies on mWkInfo already being set by Get.
            if (!mSerializer.IsPreferencesByWorkspace())
            {
                mSerializer.SetPreferencesByWorkspace(
                    GetWorkspacesForCurrentSession());
            }

            mWorkspacesTable = mSerializer.Load();

            mBaseQueries = InitBaseQueries();
        }

        static void SaveWorkspacesTable(
            ViewStoredQuerySetSerializer serializer,
            Hashtable table,
            WorkspaceInfo wkInfo)
        {
            // Changes made in a temporary workspace stay in memory and are never written to disk.
            if (wkInfo.IsTemporary)
                return;

            serializer.Save(table);
        }

        ViewStoredQuerySetSerializer mSerializer;
        Hashtable mBaseQueries;

        Hashtable mWorkspacesTable;

        /// <summary>
        /// Static, so it applies to the single shared instance and is replaced by each Get.
        /// </summary>
        static WorkspaceInfo mWkInfo;

        static ViewQueryStorer mInstance = null;
    }
}
