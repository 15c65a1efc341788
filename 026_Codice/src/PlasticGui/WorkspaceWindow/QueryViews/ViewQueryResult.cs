/*
 * Turns a query result into a flat list of row objects that a view can filter, sort and look up by
 * row. A result that spans several repositories wraps each object together with its repository
 * spec. A single-repository result stores bare objects and keeps the one spec in a field; a null
 * spec field is how the class tells the two modes apart. Filtering builds a separate list that
 * every read uses instead of the full list until an empty filter clears it. Sorting works in place
 * on whichever list is current and picks a comparer by object type, wrapping it for
 * multi-repository rows.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.QueryViews.CodeReviews;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;
using PlasticGui.WorkspaceWindow.QueryViews.Shelves;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class ViewQueryResult
    {
        /// <summary>
        /// Pairs a result object with the repository it came from, so rows from different
        /// repositories stay distinguishable in one list.
        /// </summary>
        public class ExtendedRepObjectInfo
        {
            public RepositorySpec RepSpec { 
                get { return mRepSpec; }
            }
            
            public RepObjectInfo RepObjectInfo {
                get { return mRepObjectInfo; }
            }

            internal ExtendedRepObjectInfo(RepositorySpec repSpec, RepObjectInfo repObjectInfo)
            {
                mRepSpec = repSpec;
                mRepObjectInfo = repObjectInfo;
            }

            RepositorySpec mRepSpec;
            RepObjectInfo mRepObjectInfo; 
        }


        /// <summary>
        /// Sorts wrapped rows: the repository column compares repository specs, and any other key
        /// is passed to the inner per-type comparer with the unwrapped objects.
        /// </summary>
        internal class ExtendedRepObjectInfoComparer : IComparer<object>
        {
            internal ExtendedRepObjectInfoComparer(
                string key, IComparer<object> comparer)
            {
                mKey = key;
                mRepObjectInfoComparer = comparer;
            }

            public int Compare(object repx, object repy)
            {
                ExtendedRepObjectInfo x = (ExtendedRepObjectInfo)repx;
                ExtendedRepObjectInfo y = (ExtendedRepObjectInfo)repy;

                if ((x == null) && (y == null))
                    return 0;

                // When only one side is null the result is 1, whichever side it is.
                if ((x == null) || (y == null))
                    return 1;

                if (mKey == PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                {
                    return mRepositoryComparer.Compare(
                        x.RepSpec, y.RepSpec);
                }

                return mRepObjectInfoComparer.Compare(
                    x.RepObjectInfo, y.RepObjectInfo);
            }

            IComparer<RepositorySpec> mRepositoryComparer = new RepositoryComparer();
            string mKey;
            IComparer<object> mRepObjectInfoComparer;
        }

        public ViewQueryResult(QueryResult queryResult)
        {
            mObjectType = queryResult.ObjectType;

            // More than one repository gives wrapped rows and leaves mRepSpec null, which switches
            // every accessor below to the wrapped mode.
            if (queryResult.RepInfos.Length > 1)
            {
                mQueryResultObjects = BuildExtendedRepObjectInfos(queryResult);
                return;
            }

            // With a single repository its spec is kept once, and only the first result array is
            // read.
            mRepSpec = queryResult.RepInfos[0].GetRepSpec();
            mQueryResultObjects = BuildRepObjectInfos(queryResult);
        }

        public int Count()
        {
            return GetCurrentResultObjects().Count;
        }

        public List<object> GetObjects()
        {
            return GetCurrentResultObjects();
        }

        /// <summary>
        /// The cast follows the mode, so passing a bare object in wrapped mode, or the reverse,
        /// throws InvalidCastException.
        /// </summary>
        public RepObjectInfo GetRepObjectInfo(object objectInfo)
        {
            if (AreExtendedRepObjectInfos())
                return ((ExtendedRepObjectInfo)objectInfo).RepObjectInfo;

            return (RepObjectInfo)objectInfo;
        }

        /// <summary>
        /// In single-repository mode every row gets the shared spec, whatever object is passed.
        /// </summary>
        public RepositorySpec GetRepositorySpec(object objectInfo)
        {
            if (AreExtendedRepObjectInfos())
                return ((ExtendedRepObjectInfo)objectInfo).RepSpec;

            return mRepSpec;
        }

        public RepObjectInfo GetRepObjectInfo(int row)
        {
            // A row at or past the end of the current list returns null instead of throwing.
            if (GetCurrentResultObjects().Count <= row)
                return null;

            return GetRepObjectInfo(GetCurrentResultObjects()[row]);
        }

        public RepositorySpec GetRepositorySpec(int row)
        {
            if (GetCurrentResultObjects().Count <= row)
                return null;

            return GetRepositorySpec(GetCurrentResultObjects()[row]);
        }

        /// <summary>
        /// Rows are searched in the current list, so with a filter active the index refers to
        /// filtered positions, and -1 means not found.
        /// </summary>
        public int GetRow(RepObjectInfo objectInfo)
        {
            if (!AreExtendedRepObjectInfos())
                return GetCurrentResultObjects().IndexOf(objectInfo);

            foreach (ExtendedRepObjectInfo result in GetCurrentResultObjects())
            {
                if (!result.RepObjectInfo.Equals(objectInfo))
                    continue;

                // In wrapped mode a match also needs an equal GUID, because objects from different
                // repositories can be equal by Equals yet still differ.
                if (!result.RepObjectInfo.GUID.Equals(objectInfo.GUID))
                    continue;

                return GetCurrentResultObjects().IndexOf(result);
            }

            return -1;
        }

        /// <summary>
        /// Filtering always starts from the full list, so a new filter replaces the previous one
        /// instead of narrowing it. The filtered list keeps the full list's current order, and
        /// sorting it later does not reorder the full list.
        /// </summary>
        public void ApplyFilter(Filter filter, List<string> columnNames)
        {
            if (filter.IsEmpty)
            {
                // A null filtered list makes every read fall back to the full list.
                mFilteredQueryResultObjects = null;
                return;
            }

            mFilteredQueryResultObjects = new List<object>();

            foreach (object objectInfo in mQueryResultObjects)
            {
                RepObjectInfo repObject = GetRepObjectInfo(objectInfo);
                RepositorySpec repSpec = GetRepositorySpec(objectInfo);

                if (!IsMatch(filter, columnNames, repObject, repSpec))
                    continue;

                mFilteredQueryResultObjects.Add(objectInfo);
            }

        }

        /// <summary>
        /// Sorts the current list in place. Descending order is built by sorting ascending and then
        /// reversing, so ties also come out reversed.
        /// </summary>
        public void Sort(string key, bool ascending)
        {
            if (!AreExtendedRepObjectInfos())
            {
                // Every row shares one repository in this mode, so the repository column has
                // nothing to order and the list is left as it is.
                if (key == PlasticLocalization.GetString(
                    PlasticLocalization.Name.RepositoryColumn))
                    return;

                GetCurrentResultObjects().Sort(GetComparer(key));
            }
            else
            {
                GetCurrentResultObjects().Sort(
                    new ExtendedRepObjectInfoComparer(key, GetComparer(key)));
            }

            if (ascending)
                return;

            GetCurrentResultObjects().Reverse();
        }

        /// <summary>
        /// RepInfos and Result are read as parallel arrays by index. For example, two repositories
        /// with 2 and 1 objects give 3 wrappers, the first two carrying the first repository's
        /// spec.
        /// </summary>
        public static List<object> BuildExtendedRepObjectInfos(QueryResult queryResult)
        {
            List<object> parsedRepObjects = new List<object>();

            for (int i = 0; i < queryResult.Result.Length; i++)
            {
                foreach (RepObjectInfo resultRepObject
                         in queryResult.Result[i])
                {
                    parsedRepObjects.Add(
                        new ExtendedRepObjectInfo(
                            queryResult.RepInfos[i].GetRepSpec(),
                            resultRepObject));
                }
            }

            return parsedRepObjects;
        }

        /// <summary>
        /// Reads only the first result array and adds its objects unwrapped.
        /// </summary>
        public static List<object> BuildRepObjectInfos(QueryResult queryResult)
        {
            List<object> parsedRepObjects = new List<object>();

            foreach (RepObjectInfo resultRepObject in queryResult.Result[0])
                parsedRepObjects.Add(resultRepObject);

            return parsedRepObjects;
        }

        bool IsMatch(
            Filter filter,
            IList<string> columnNames,
            RepObjectInfo repObject,
            RepositorySpec repSpec)
        {
            //---- NOTE 
            //  When a non parameterized filter is introduced, it is trasnformed in a
            // full match type. We have to chek if the object matches also with a 
            // parameterized type. That's why we check if there is a full match in any
            // camp, it it doesn't match then we continue the loop to try to find a
            // matching parameterized type for example "Finished" can be full match of, 
            // for example, "@locked:false"
            if (filter.IsNonParameterizedFilter)
                return IsFullMatch(filter, columnNames, repObject, repSpec);

            return IsFilterParameterized(filter, columnNames, repObject, repSpec);
        }

        // If the filter is a non parameterized filter, we have to check to there is
        // a full match in any camp
        bool IsFullMatch(
            Filter filter,
            IList<string> columnNames,
            RepObjectInfo repObject,
            RepositorySpec repSpec)
        {
            foreach (string columnName in columnNames)
            {
                if (filter.MatchFull(
                    RepObjectInfoView.GetColumnText(
                        repSpec, repObject, columnName)))
                {
                    return true;
                }
            }

            return false;
        }

        // If the filter is a parameterized filter, we have to check all parameters
        // for single camp, confirming all filter are equals
        bool IsFilterParameterized(
            Filter filter,
            IList<string> columnNames,
            RepObjectInfo repObject,
            RepositorySpec repSpec)
        {
            foreach (string columnName in columnNames)
            {
                if (!filter.MatchParameter(
                    RepObjectInfoView.GetColumnText(
                        repSpec, repObject, columnName), columnName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The mode is derived from the spec field, which only the single-repository constructor
        /// path sets.
        /// </summary>
        bool AreExtendedRepObjectInfos()
        {
            return mRepSpec == null;
        }

        List<object> GetCurrentResultObjects()
        {
            if (mFilteredQueryResultObjects == null)
                return mQueryResultObjects;

            return mFilteredQueryResultObjects;
        }

        /// <summary>
        /// In multi-repository mode mRepSpec is null, so each comparer is given a null server.
        /// Object types without a comparer return null.
        /// </summary>
        IComparer<object> GetComparer(string key)
        {
            switch (mObjectType)
            {
                case EnumQueryObjectType.Branch:
                    return new BranchesViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server); 
                case EnumQueryObjectType.Changeset:
                    return new ChangesetsViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server); 
                case EnumQueryObjectType.Marker:
                    return new LabelsViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server);
                case EnumQueryObjectType.Shelve:
                    return new ShelvesViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server);
                case EnumQueryObjectType.AttributeEntity:
                    return new AttributesViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server);
                case EnumQueryObjectType.Review:
                    return new CodeReviewsViewComparer(
                        key, mRepSpec == null ? null : mRepSpec.Server);
                case EnumQueryObjectType.Attribute:
                // Not supported yet for "find" queries
                case EnumQueryObjectType.LinkEntity:
                // Not supported yet for "find" queries
                case EnumQueryObjectType.Link:
                // Not supported yet for "find" queries
                case EnumQueryObjectType.Merge:
                // Not supported yet for "find" queries
                    break;
            }

            return null;
        }

        /// <summary>
        /// The full list in result order, or in the last order sorting left it in when no filter
        /// was active.
        /// </summary>
        List<object> mQueryResultObjects;
        /// <summary>
        /// Null when no filter is active; otherwise the rows that passed the last filter.
        /// </summary>
        List<object> mFilteredQueryResultObjects;
        EnumQueryObjectType mObjectType;
        RepositorySpec mRepSpec;
    }
}
