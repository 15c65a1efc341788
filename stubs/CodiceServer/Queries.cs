// Stand-in for the version-control server's find queries: evaluates a query that the client has parsed and resolved
// (object type, conditions with their solved values, order, offset and limit) over what a repository stores, and
// answers in the shape the client reads for that object type. It knows changesets, shelves, branches, labels,
// revisions, the moves and removals of items, code reviews, attribute types and the attribute values set on objects; a
// field it does not know is refused.
// It also answers the plainest SQL query: SELECT columns (or *) FROM one table of stored objects, with an optional
// WHERE column = value; other SQL is refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace CodiceServer
{
    /// <summary>
    /// Each find first gathers the stored objects of its type (changesets with a number of zero or
    /// more, shelves below zero, labels joined to their changeset's branch) and hands them to
    /// Select, which keeps those whose condition tree Matches, sorts them by the order field
    /// through Values and Compare, then skips the offset and takes the limit when it is above zero.
    /// Values turns a query field into the object's values by testing the object's type in turn,
    /// and a predicate holds when any of those values meets it. The SQL form parses its text with
    /// one regular expression and reads columns by reflection. The class keeps no state but the
    /// repository, reading it afresh on each call.
    /// </summary>
    class Queries
    {
        internal Queries(Repository repository)
        {
            mRepository = repository;
        }

        internal object Run(Query query)
        {
            switch (query.ObjectType)
            {
                case EnumQueryObjectType.Changeset:
                    return new ChangesetExtendedInfoArray(Select(query, mRepository.Changesets.Values
                        .Where(cset => cset.ChangesetId >= 0).Select(cset => // shelves are not changesets
                        new ChangesetExtendedInfo
                        {
                            Id = cset.Id, RepId = cset.RepId, Owner = cset.Owner, UtcTimeStamp = cset.UtcTimeStamp,
                            GUID = cset.GUID, Comment = cset.Comment, ChangesetId = cset.ChangesetId,
                            BranchId = cset.BranchId, ParentId = cset.ParentId, RootRevId = cset.RootRevId,
                            BranchName = mRepository.GetBranch(cset.BranchId).Name
                        })));
                case EnumQueryObjectType.Shelve:
                    return Select(query, mRepository.Changesets.Values.Where(cset => cset.ChangesetId < 0)).ToArray();
                case EnumQueryObjectType.Branch:
                    return Select(query, mRepository.Branches).ToArray();
                case EnumQueryObjectType.Marker:
                    return new MarkerExtendedInfoArray(Select(query, mRepository.Labels.Select(label =>
                    {
                        BranchInfo branch = mRepository.GetBranch(mRepository.GetChangeset(label.Changeset).BranchId);
                        return new MarkerExtendedInfo
                        {
                            Id = label.Id, RepId = label.RepId, Owner = label.Owner, UtcTimeStamp = label.UtcTimeStamp,
                            GUID = label.GUID, Comment = label.Comment, Name = label.Name,
                            Changeset = label.Changeset, BranchId = branch.Id, BranchName = branch.Name
                        };
                    })));
                case EnumQueryObjectType.MoveRealization:
                    return Select(query, History.Moves(mRepository)).ToArray();
                case EnumQueryObjectType.RemovedRealization:
                    return Select(query, History.Removals(mRepository)).ToArray();
                case EnumQueryObjectType.Review:
                    return Select(query, mRepository.Reviews);
                case EnumQueryObjectType.AttributeEntity:
                    return Select(query, mRepository.Attributes);
                case EnumQueryObjectType.Revision:
                    return new RevisionInfoArray(Select(query, mRepository.Revisions.Values
                        .Where(rev => rev.Changeset >= 0))); // shelved revisions are not revisions
                case EnumQueryObjectType.Attribute:
                    return Select(query, mRepository.AttributeValues);
                default:
                    throw new NotSupportedException("find " + query.ObjectType);
            }
        }

        // The table the query command prints: a column of text for each column selected, a row for each object of the
        // table whose column has the value given; a column is a field of the stored object, by its name.
        internal DataSet Run(string sql)
        {
            Dictionary<string, IEnumerable<RepObjectInfo>> tables = new Dictionary<string, IEnumerable<RepObjectInfo>>(
                StringComparer.OrdinalIgnoreCase)
            {
                { "branch", mRepository.Branches }, { "changeset", mRepository.Changesets.Values },
                { "label", mRepository.Labels }, { "revision", mRepository.Revisions.Values },
                { "attribute", mRepository.Attributes }, { "review", mRepository.Reviews }
            };

            Match match = Regex.Match(sql, @"^\s*SELECT\s+(?<columns>[\w\s,]+?|\*)\s+FROM\s+(?<table>\w+)" +
                @"(\s+WHERE\s+(?<where>\w+)\s*=\s*('(?<value>([^']|'')*)'|(?<value>[^\s']+)))?\s*;?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            IEnumerable<RepObjectInfo> objects;
            if (!match.Success || !tables.TryGetValue(match.Groups["table"].Value, out objects))
                throw new NotSupportedException("query " + sql);

            string[] columns = match.Groups["columns"].Value == "*" ? AllColumns(objects) :
                match.Groups["columns"].Value.Split(',').Select(column => column.Trim()).ToArray();
            string value = match.Groups["value"].Value.Replace("''", "'");
            DataTable table = new DataTable("plasticTable");
            foreach (string column in columns)
                table.Columns.Add(column);

            foreach (RepObjectInfo obj in objects)
            {
                string field = match.Groups["where"].Success ? Column(obj, match.Groups["where"].Value) : null;
                if (!match.Groups["where"].Success || (field != null && Compare(field, value) == 0))
                    table.Rows.Add(columns.Select(column => Column(obj, column)).ToArray());
            }

            DataSet result = new DataSet("queryResult");
            result.Tables.Add(table);
            return result;
        }

        // SELECT *: every public field and property of the table's objects.
        static string[] AllColumns(IEnumerable<RepObjectInfo> objects)
        {
            RepObjectInfo first = objects.FirstOrDefault();
            if (first == null)
                return new string[0];

            return first.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(field => field.Name)
                .Concat(first.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(property => property.GetIndexParameters().Length == 0).Select(property => property.Name))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        // A field of the object by its name without case, as text; a user as its SEID.
        static string Column(RepObjectInfo obj, string name)
        {
            MemberInfo member = obj.GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance |
                BindingFlags.IgnoreCase).FirstOrDefault(found => found is FieldInfo || found is PropertyInfo);
            if (member == null)
                throw new NotSupportedException(string.Format("query {0} by {1}", obj.GetType().Name, name));

            object value = member is FieldInfo ?
                ((FieldInfo)member).GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
            SEID user = value as SEID;
            return user != null ? user.Data : value == null ? null : value.ToString();
        }

        // The objects that meet the conditions, in the query's order, from its offset on, at most its limit.
        List<T> Select<T>(Query query, IEnumerable<T> objects) where T : RepObjectInfo
        {
            List<T> result = objects.Where(obj => Matches(query.Conditions, obj)).ToList();

            EnumQueryAttributeType orderBy = query.OrderByFieldType;
            result = (query.OrderByType == OrderType.Desc ?
                result.OrderByDescending(obj => Values(obj, orderBy).Single(), Comparer<object>.Create(Compare)) :
                result.OrderBy(obj => Values(obj, orderBy).Single(), Comparer<object>.Create(Compare))).ToList();

            IEnumerable<T> page = result.Skip((int)query.Offset);
            return (query.Limit > 0 ? page.Take((int)query.Limit) : page).ToList();
        }

        // The conditions of a level are joined as in SQL: AND before OR.
        bool Matches(GenericCondition condition, RepObjectInfo obj)
        {
            if (condition == null)
                return true;

            bool result;
            Condition conditions = condition as Condition;
            if (conditions == null)
            {
                result = Matches((Predicate)condition, obj);
            }
            else
            {
                result = false;
                bool all = Matches(conditions.Conditions[0], obj);
                for (int i = 1; i < conditions.Conditions.Count; i++)
                {
                    if (string.Equals(conditions.Operators[i - 1], "OR", StringComparison.OrdinalIgnoreCase))
                    {
                        result |= all;
                        all = true;
                    }

                    all = all && Matches(conditions.Conditions[i], obj);
                }

                result |= all;
            }

            return result != condition.IsNegated;
        }

        // A field with more than one value (a branch's changesets) meets the predicate when one of them does.
        bool Matches(Predicate predicate, RepObjectInfo obj)
        {
            object value = predicate.Object1.SolvedValue;
            foreach (object field in Values(obj, predicate.FieldType))
            {
                if (field == null)
                    continue;

                switch (predicate.Operator.ToLowerInvariant())
                {
                    case "=": if (Compare(field, value) == 0) return true; break;
                    case "!=":
                    case "<>": if (Compare(field, value) != 0) return true; break;
                    case "<": if (Compare(field, value) < 0) return true; break;
                    case "<=": if (Compare(field, value) <= 0) return true; break;
                    case ">": if (Compare(field, value) > 0) return true; break;
                    case ">=": if (Compare(field, value) >= 0) return true; break;
                    case "like": if (Like(field.ToString(), value.ToString())) return true; break;
                    case "":
                        if (Compare(field, value) >= 0 && Compare(field, predicate.Object2.SolvedValue) <= 0)
                            return true;
                        break;
                    default: throw new NotSupportedException(predicate.Operator);
                }
            }

            return false;
        }

        // Text compares without case, as the server's database does.
        static int Compare(object field, object value)
        {
            if (field is DateTime)
                return ((DateTime)field).Ticks.CompareTo(((DateTime)value).Ticks);
            if (field is string || value is string)
                return string.Compare(field.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase);

            return Convert.ToInt64(field).CompareTo(Convert.ToInt64(value));
        }

        // '%' stands for any text, '_' for one character.
        static bool Like(string field, string pattern)
        {
            string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(field, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        // The values of an object's field as the query compares them: ids, changeset numbers, names, dates.
        IEnumerable<object> Values(RepObjectInfo obj, EnumQueryAttributeType field)
        {
            switch (field)
            {
                case EnumQueryAttributeType.Id: return new object[] { obj.Id };
                case EnumQueryAttributeType.Guid: return new object[] { obj.GUID.ToString() };
                case EnumQueryAttributeType.Comment: return new object[] { obj.Comment };
                case EnumQueryAttributeType.Owner: return new object[] { obj.Owner == null ? null : obj.Owner.Data };
                case EnumQueryAttributeType.Date: return new object[] { obj.UtcTimeStamp };
                case EnumQueryAttributeType.AttributeTypeCommon:
                    return AttributeValuesOf(obj).Select(value => (object)value.IdAttribute);
                case EnumQueryAttributeType.AttributeValueCommon:
                    return AttributeValuesOf(obj).Select(value => value.Value);
            }

            RevisionInfo revision = obj as RevisionInfo;
            if (revision != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.RevisionType: return new object[] { (int)revision.Type };
                    case EnumQueryAttributeType.RevisionSize: return new object[] { revision.Size };
                    case EnumQueryAttributeType.RevisionChangeset: return new object[] { revision.Changeset };
                    case EnumQueryAttributeType.RevisionBranch: return new object[] { revision.BranchId };
                    case EnumQueryAttributeType.RevisionItem:
                    case EnumQueryAttributeType.RevisionItemId: return new object[] { revision.ItemId };
                    case EnumQueryAttributeType.RevisionParent: return new object[] { revision.ParentId };
                }
            }

            ChangesetInfo changeset = obj as ChangesetInfo;
            if (changeset != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.ChangesetId: return new object[] { changeset.ChangesetId };
                    case EnumQueryAttributeType.ShelveId: return new object[] { -changeset.ChangesetId };
                    case EnumQueryAttributeType.ChangesetBranch: return new object[] { changeset.BranchId };
                    case EnumQueryAttributeType.ChangesetParent: return new object[] { changeset.ParentId };
                    case EnumQueryAttributeType.ChangesetOnlyWithRevisions:
                        return new object[] { mRepository.Revisions.Values.Any(
                            rev => rev.Changeset == changeset.ChangesetId) ? "T" : "F" };
                }
            }

            BranchInfo branch = obj as BranchInfo;
            if (branch != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.BranchName: return new object[] { branch.Name.Substring(branch.Name.LastIndexOf('/') + 1) };
                    case EnumQueryAttributeType.BranchParent: return new object[] { branch.ParentBranch };
                    case EnumQueryAttributeType.BranchChangesets:
                        return mRepository.Changesets.Values.Where(cset => cset.BranchId == branch.Id)
                            .Select(cset => (object)cset.UtcTimeStamp);
                }
            }

            MarkerExtendedInfo label = obj as MarkerExtendedInfo;
            if (label != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.MarkerName: return new object[] { label.Name };
                    case EnumQueryAttributeType.MarkerChangeset: return new object[] { label.Changeset };
                    case EnumQueryAttributeType.MarkerBranch: return new object[] { label.BranchId };
                }
            }

            MoveRealizationInfo move = obj as MoveRealizationInfo;
            if (move != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.RevisionItem:
                    case EnumQueryAttributeType.RevisionItemId: return new object[] { move.ItemId };
                    case EnumQueryAttributeType.MoveSrcDirRev: return new object[] { move.SrcDirRev.Id };
                    case EnumQueryAttributeType.MoveDstDirRev: return new object[] { move.DstDirRev.Id };
                    case EnumQueryAttributeType.MoveSrcChangeset: return new object[] { ChangesetOf(move).ParentId };
                    case EnumQueryAttributeType.MoveDstChangeset: return new object[] { ChangesetOf(move).ChangesetId };
                    case EnumQueryAttributeType.MoveSrcBranch:
                    case EnumQueryAttributeType.MoveDstBranch: return new object[] { ChangesetOf(move).BranchId };
                }
            }

            RemovedRealizationInfo removed = obj as RemovedRealizationInfo;
            if (removed != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.RevisionItem:
                    case EnumQueryAttributeType.RevisionItemId: return new object[] { removed.ItemId };
                    case EnumQueryAttributeType.MoveSrcDirRev: return new object[] { removed.DirRev.Id };
                    case EnumQueryAttributeType.RevisionChangeset: return new object[] { ChangesetOf(removed).ChangesetId };
                    case EnumQueryAttributeType.RevisionBranch: return new object[] { ChangesetOf(removed).BranchId };
                }
            }

            ReviewInfo review = obj as ReviewInfo;
            if (review != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.ReviewTitle: return new object[] { review.Title };
                    case EnumQueryAttributeType.ReviewAssignee: return new object[] { review.Assignee == null ? null : review.Assignee.Data };
                    case EnumQueryAttributeType.ReviewStatus: return new object[] { review.StatusId };
                    case EnumQueryAttributeType.ReviewTargetId: return new object[] { review.TargetId };
                    case EnumQueryAttributeType.ReviewTargetType: return new object[] { (int)review.TargetType };
                }
            }

            AttributeInfo attribute = obj as AttributeInfo;
            if (attribute != null && field == EnumQueryAttributeType.AttributeEntityName)
                return new object[] { attribute.Name };

            AttributeRealizationInfo attributeValue = obj as AttributeRealizationInfo;
            if (attributeValue != null)
            {
                switch (field)
                {
                    case EnumQueryAttributeType.AttributeType: return new object[] { attributeValue.IdAttribute };
                    case EnumQueryAttributeType.AttributeSrcObj: return new object[] { attributeValue.SourceObject.Id };
                    case EnumQueryAttributeType.AttributeValue: return new object[] { attributeValue.Value };
                }
            }

            throw new NotSupportedException(string.Format("find {0} by {1}", obj.GetType().Name, field));
        }

        // The attribute values set on the object.
        IEnumerable<AttributeRealizationInfo> AttributeValuesOf(RepObjectInfo obj)
        {
            return mRepository.AttributeValues.Where(value => value.SourceObject.Id == obj.Id);
        }

        // A move or removal has the object id of the changeset that made it.
        ChangesetInfo ChangesetOf(RepObjectInfo realization)
        {
            return mRepository.Changesets.Values.First(cset => cset.Id == realization.Id);
        }

        readonly Repository mRepository;
    }
}
