/*
 * Checks a parsed Query against a fixed table of queryable object types, their filterable
 * attributes and their allowed sort fields, and can also print that table as text.
 * DoSemanticAnalysis builds the table with SemanticInfo.Build and resolves the object name to a
 * type. It then gives a type to the order-by field and to every predicate field, rejects a
 * guid-list predicate that is not the only condition, and finally has AttributeChecker check each
 * predicate value. DoResolutionBasedInRepositoryInfo is a separate pass over the same predicates
 * that hands each value to caller-supplied resolvers. GetObjectList prints the canonical object
 * names with their attributes. No table outlives a call, because each method that needs one builds
 * a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Codice.CM.Common
{
	public static class QuerySemanticManager
	{
		/// <summary>
		/// Changes q in place by setting ObjectType, OrderByFieldType and each predicate's
		/// FieldType, then validates the predicate values. Throws CmException for an unknown object
		/// name, for an order-by field the object type cannot sort on, or for a guid-list predicate
		/// mixed with other predicates. stringQuery and customDateFormat are only passed through to
		/// AttributeChecker.CheckAttribute.
		/// </summary>
		public static void DoSemanticAnalysis( Query q, string stringQuery, string customDateFormat)
		{
			// The table is built anew on every call, so edits to Build take effect with no cache
			// to reset, at the cost of rebuilding every dictionary for each query.
			SemanticInfo info = SemanticInfo.Build();

			// The object type must be resolved first because the order-by check and the attribute
			// lookup below are both keyed by it. Name lookup ignores case, so "Branches" and
			// "branches" both resolve to Branch.
			q.ObjectType = GetObjectType(q.ObjectName, info.ObjectNames, info.ObjectAlias);
			// The order-by field is validated before the null-conditions return, so a query with
			// no conditions still fails on a bad sort field.
			q.OrderByFieldType = GetOrderByFieldType(q.ObjectType, q.ObjectName, q.OrderByFieldName, info.SortingFields);

			// This indexer cannot miss: Build registers an attribute table in Objects for every
			// type that appears in ObjectNames or ObjectAlias, and GetObjectType only returns
			// types taken from those two maps.
			ObjectTypeAttributes attrs = info.Objects[q.ObjectType];

			// Without conditions there are no predicates to type or check, so the query is
			// complete once its object type and sort field are set.
			if (q.Conditions == null)
				return;

			Predicate[] predicates = q.Conditions.GetPredicates();

			foreach (Predicate pred in predicates)
			{
				// The field type must be set here, before IsGuidListPredicate tests it and before
				// ResolvePredicates hands the predicate to AttributeChecker.
				pred.FieldType = attrs.GetAttributeType(pred.FieldName);

				if (!IsGuidListPredicate(pred))
				    continue;

				// The test uses the total predicate count, not the predicate's position. A
				// guid-list predicate anywhere in a query with two or more predicates throws, even
				// when it comes first, while a query whose only predicate is a guid list passes.
				// Predicates after the one that throws never get their FieldType set.
				if (predicates.Length > 1)
					throw new CmException("FIND_LIST_GUID_CONDITION_IS_NOT_ALONE");
			}

			// Runs only after the loop has typed every predicate, so the value checks see the
			// final field types for all of them.
			ResolvePredicates(q, stringQuery, customDateFormat);
		}

		/// <summary>
		/// A second pass over the predicates that does not use SemanticInfo. Each operand is handed
		/// to AttributeChecker.ResolveAtributteForRepository together with the three resolvers. It
		/// returns without doing anything when the query has no conditions.
		/// </summary>
		public static void DoResolutionBasedInRepositoryInfo(Query q, string stringQuery,
			AttributeChecker.ISpecGenerator specGen,
			AttributeChecker.IObjectSpecResolver specResolver,
			AttributeChecker.ISeidResolver seidResolver)
		{
			if (q.Conditions == null)
				return;

			Predicate[] predicates = q.Conditions.GetPredicates();

			foreach (Predicate pred in predicates)
			{
				// Object1 is resolved for every predicate; the same call pattern is used in
				// ResolvePredicates.
				AttributeChecker.ResolveAtributteForRepository(pred, pred.Object1, stringQuery,
					specGen, specResolver, seidResolver);

				// Only a between predicate has a second bound in Object2. For any other predicate
				// this method leaves Object2 alone.
				if (!pred.isBetween())
				    continue;

				AttributeChecker.ResolveAtributteForRepository(pred, pred.Object2, stringQuery,
					specGen, specResolver, seidResolver);
			}
		}

		/// <summary>
		/// Builds one text block per canonical object type. Each block is the name upper-cased on
		/// its own line, then one tab-indented line per attribute name, then a blank line, for
		/// example "BRANCH\n\t&lt;attribute&gt;\n...\n\n". Aliases are left out because only the
		/// ObjectNames keys are listed.
		/// </summary>
		public static string GetObjectList()
		{
			SemanticInfo info = SemanticInfo.Build();

			StringBuilder builder = new StringBuilder();

			// The keys are copied into a list so they can be sorted, because dictionary
			// enumeration order is not defined. Sorting with the default string comparer puts
			// "attribute" before "attributetype" and "attributetype" before "branch".
			List<string> objNames = new List<string>(info.ObjectNames.Keys);
			objNames.Sort();

			foreach (string name in objNames)
			{
				// Takes two lookups: from the name to its type in ObjectNames, then from that type
				// to its attribute table in Objects.
				ObjectTypeAttributes objectAttrs = info.Objects[info.ObjectNames[name]];

				// ToUpperInvariant gives the same output under any current culture; for example,
				// "linktype" is printed as "LINKTYPE".
				builder.AppendFormat("{0}\n", name.ToUpperInvariant());

				IList<string> attrNames = objectAttrs.GetAttributeList();

				foreach (string attrName in attrNames)
					builder.AppendFormat("\t{0}\n", attrName);

				builder.Append("\n");
			}

			return builder.ToString();
		}

		/// <summary>
		/// Tries canonical names first, then aliases, and both dictionaries ignore case under the
		/// invariant culture. For example, "Labels" misses ObjectNames, hits ObjectAlias and
		/// returns Marker. An unmatched name throws FIND_TYPE_NOT_EXISTS with that name as its
		/// argument.
		/// </summary>
		static EnumQueryObjectType GetObjectType(string objName,
			Dictionary<string, EnumQueryObjectType> objectNames,
			Dictionary<string, EnumQueryObjectType> objectAlias)
		{
			if (objectNames.ContainsKey(objName))
				return objectNames[objName];

			if (objectAlias.ContainsKey(objName))
				return objectAlias[objName];

			throw new CmException(
				"FIND_TYPE_NOT_EXISTS", new object[] { objName });

		}

		/// <summary>
		/// Returns true only when four things all hold: the field is typed Guid, the operator is
		/// exactly "=", there is no second operand, and the first operand's value is a string that
		/// starts with "list" in any letter case. For example, a Guid field with "=" and the string
		/// "ListA" gives true. The same predicate with "!=" or with a non-string value gives false.
		/// </summary>
		static bool IsGuidListPredicate(Predicate p)
		{
			if (p.FieldType != EnumQueryAttributeType.Guid)
			    return false;

			if (p.Operator != "=")
			    return false;

			// A non-null Object2 means a two-operand predicate such as between, which cannot be a
			// list predicate.
			if (p.Object2 != null)
			    return false;

			// This type test keeps the string cast below from failing on values that are not
			// strings.
			if (!(p.Object1.QueryValue is string))
			    return false;

			// The prefix test ignores case, so "List", "LIST" and "list" all match; the rest of
			// the string is not examined here.
			return ((string)p.Object1.QueryValue).StartsWith("list",
				StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Maps the order-by field name to an attribute type and accepts it only when that type is
		/// in the object type's SortingFields list. An empty or null name means default ordering by
		/// Id and skips the table check, so every object type accepts it.
		/// </summary>
		static EnumQueryAttributeType GetOrderByFieldType(EnumQueryObjectType objectType,
			string objectName, string fieldName,
			Dictionary<EnumQueryObjectType,
			List<EnumQueryAttributeType>> sorting)
		{
			// For example, an empty order-by field returns Id even for Revision, which has no
			// sorting list at all.
			if (String.IsNullOrEmpty(fieldName))
				return EnumQueryAttributeType.Id;

			// Guid serves as the "unrecognized name" value. No SortingFields list contains Guid,
			// so any name not matched below ends in the exception.
			EnumQueryAttributeType fieldType = EnumQueryAttributeType.Guid;

			// Each comparison ignores case, and the seven names are distinct, so at most one
			// assignment takes effect. The sort names differ from the attribute names: branches
			// sort by "branchname" and labels by "labelname", although both attributes are called
			// "Name".
			if (String.Compare(fieldName, "id", true) == 0)
				fieldType = EnumQueryAttributeType.Id;

			if (String.Compare(fieldName, "date", true) == 0)
				fieldType = EnumQueryAttributeType.Date;

			if (String.Compare(fieldName, "changesetid", true) == 0)
				fieldType = EnumQueryAttributeType.ChangesetId;

			if (String.Compare(fieldName, "branchname", true) == 0)
				fieldType = EnumQueryAttributeType.BranchName;

			if (String.Compare(fieldName, "status", true) == 0)
				fieldType = EnumQueryAttributeType.ReviewStatus;

			if (String.Compare(fieldName, "modifieddate", true) == 0)
				fieldType = EnumQueryAttributeType.ReviewModifiedDate;

			if (String.Compare(fieldName, "labelname", true) == 0)
				fieldType = EnumQueryAttributeType.MarkerName;

			List<EnumQueryAttributeType> attributes;

			// Only Marker, Branch, Changeset and Review have a SortingFields entry, so every other
			// type rejects any explicit order-by. For example, branch with "Date" returns Date.
			// Label with "id" throws, because the label list holds only Date and MarkerName.
			// Revision with "date" throws, because Revision has no entry.
			if (sorting.TryGetValue(objectType, out attributes) && attributes.Contains(fieldType))
				return fieldType;

			// The error carries the object name as the query wrote it along with the field name.
			throw new CmException(
				"FIND_ORDERBY_NOT_VALID", new object[] { objectName, fieldName });
		}

		/// <summary>
		/// Checks each operand with AttributeChecker.CheckAttribute and expects DoSemanticAnalysis
		/// to have set every predicate's FieldType first. The null test repeats the caller's guard,
		/// so the method also returns without work when called on a query with no conditions.
		/// </summary>
		static void ResolvePredicates(Query q, string stringQuery, string customDateFormat)
		{
			if (q.Conditions == null)
			    return;

			Predicate[] predicates = q.Conditions.GetPredicates();

			foreach (Predicate pred in predicates)
			{
				AttributeChecker.CheckAttribute(pred, pred.Object1, stringQuery, customDateFormat);

				// Object2 is checked only for between predicates, the one kind that carries a
				// second bound.
				if (!pred.isBetween())
				    continue;

				AttributeChecker.CheckAttribute(pred, pred.Object2, stringQuery, customDateFormat);
			}
		}

		/// <summary>
		/// Holds the lookup tables that define which objects, attributes and sort fields a query
		/// may use. The fields are readonly references to mutable dictionaries, and only Build
		/// fills them.
		/// </summary>
		class SemanticInfo
		{
			/// <summary>
			/// Attribute table per object type. Every type that can be reached through ObjectNames
			/// or ObjectAlias has an entry here.
			/// </summary>
			internal readonly Dictionary<EnumQueryObjectType, ObjectTypeAttributes> Objects =
				new Dictionary<EnumQueryObjectType, ObjectTypeAttributes>();

			/// <summary>
			/// Canonical name per type. These names are listed by GetObjectList and matched before
			/// aliases, and the invariant case-insensitive comparer makes every lookup ignore case.
			/// </summary>
			internal readonly Dictionary<string, EnumQueryObjectType> ObjectNames =
				new Dictionary<string, EnumQueryObjectType>(StringComparer.InvariantCultureIgnoreCase);

			/// <summary>
			/// Alternate spellings using the same comparer. A string present in both maps would
			/// resolve through ObjectNames, since that map is tried first.
			/// </summary>
			internal readonly Dictionary<string, EnumQueryObjectType> ObjectAlias =
				new Dictionary<string, EnumQueryObjectType>(StringComparer.InvariantCultureIgnoreCase);

			/// <summary>
			/// Allowed explicit sort fields per type. Types absent here accept only the default Id
			/// ordering.
			/// </summary>
			internal readonly Dictionary<EnumQueryObjectType, List<EnumQueryAttributeType>> SortingFields =
				new Dictionary<EnumQueryObjectType, List<EnumQueryAttributeType>>();

			/// <summary>
			/// The constructor is private, so instances are created only inside this class, in
			/// practice by Build.
			/// </summary>
			private SemanticInfo() { }

			/// <summary>
			/// Registers each object type with the same steps: fill an attribute table, add it to
			/// Objects, add the canonical name, add the aliases, and for four types add a sorting
			/// list. Dictionary.Add throws on a duplicate key, so reusing a name, alias or type in
			/// another block makes every call fail while the table is built.
			/// </summary>
			internal static SemanticInfo Build()
			{
				SemanticInfo sInfo = new SemanticInfo();

				// Revision

				ObjectTypeAttributes rvAttrs = new ObjectTypeAttributes();

				rvAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				rvAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				rvAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				rvAttrs.AddAttribute("Type", EnumQueryAttributeType.RevisionType);
				rvAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				rvAttrs.AddAttribute("Size", EnumQueryAttributeType.RevisionSize);
				rvAttrs.AddAttribute("Changeset", EnumQueryAttributeType.RevisionChangeset);
				rvAttrs.AddAttribute("Branch", EnumQueryAttributeType.RevisionBranch);
				rvAttrs.AddAttribute("Item", EnumQueryAttributeType.RevisionItem);
				rvAttrs.AddAttribute("ItemId", EnumQueryAttributeType.RevisionItemId);
				rvAttrs.AddAttribute("Parent", EnumQueryAttributeType.RevisionParent);
				rvAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				rvAttrs.AddAttribute("ReturnParent", EnumQueryAttributeType.RevisionReturnParent);
				// Attribute and AttrValue map to common types that are shared by revisions,
				// labels, branches, changesets and shelves.
				rvAttrs.AddAttribute("Attribute", EnumQueryAttributeType.AttributeTypeCommon);
				rvAttrs.AddAttribute("AttrValue", EnumQueryAttributeType.AttributeValueCommon);

				// The same five replication names appear on revisions, labels, branches, attribute
				// types, changesets and shelves, always mapped to the same ObjReplication types.
				rvAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				rvAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				rvAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				rvAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				rvAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				rvAttrs.AddAttribute("WorkspaceCheckoutId", EnumQueryAttributeType.RevisionWokspaceCheckoutId);
				rvAttrs.AddAttribute("Archived", EnumQueryAttributeType.RevisionArchived);
				rvAttrs.AddAttribute("Shelve", EnumQueryAttributeType.RevisionShelve);

				sInfo.Objects.Add(EnumQueryObjectType.Revision, rvAttrs);
				sInfo.ObjectNames.Add("revision", EnumQueryObjectType.Revision);
				sInfo.ObjectAlias.Add("revs", EnumQueryObjectType.Revision);
				sInfo.ObjectAlias.Add("revisions", EnumQueryObjectType.Revision);

				// Labels

				ObjectTypeAttributes labelAttrs = new ObjectTypeAttributes();

				labelAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				labelAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				labelAttrs.AddAttribute("Branch", EnumQueryAttributeType.MarkerBranch);
				// Two names map to MarkerBranch, so "Branch" and "Branchid" filter labels in the
				// same way.
				labelAttrs.AddAttribute("Branchid", EnumQueryAttributeType.MarkerBranch);
				labelAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				labelAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				labelAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				labelAttrs.AddAttribute("Name", EnumQueryAttributeType.MarkerName);
				labelAttrs.AddAttribute("Changeset", EnumQueryAttributeType.MarkerChangeset);
				labelAttrs.AddAttribute("Attribute", EnumQueryAttributeType.AttributeTypeCommon);
				labelAttrs.AddAttribute("AttrValue", EnumQueryAttributeType.AttributeValueCommon);

				labelAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				labelAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				labelAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				labelAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				labelAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				sInfo.Objects.Add(EnumQueryObjectType.Marker, labelAttrs);
				sInfo.ObjectNames.Add("marker", EnumQueryObjectType.Marker);
				sInfo.ObjectAlias.Add("markers", EnumQueryObjectType.Marker);
				sInfo.ObjectAlias.Add("label", EnumQueryObjectType.Marker);
				sInfo.ObjectAlias.Add("labels", EnumQueryObjectType.Marker);

				// Labels can be sorted by "date" or "labelname" only. An explicit "id" is rejected
				// for them, even though Id is what an empty order-by yields.
				List<EnumQueryAttributeType> labelOrderBy = new List<EnumQueryAttributeType>();
				labelOrderBy.Add(EnumQueryAttributeType.Date);
				labelOrderBy.Add(EnumQueryAttributeType.MarkerName);

				sInfo.SortingFields.Add(EnumQueryObjectType.Marker, labelOrderBy);

				// Branches

				ObjectTypeAttributes branchAttrs = new ObjectTypeAttributes();

				branchAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				branchAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				branchAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				branchAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				branchAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				branchAttrs.AddAttribute("Name", EnumQueryAttributeType.BranchName);
				branchAttrs.AddAttribute("Parent", EnumQueryAttributeType.BranchParent);
				branchAttrs.AddAttribute("Attribute", EnumQueryAttributeType.AttributeTypeCommon);
				branchAttrs.AddAttribute("AttrValue", EnumQueryAttributeType.AttributeValueCommon);

				branchAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				branchAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				branchAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				branchAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				branchAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				branchAttrs.AddAttribute("Item", EnumQueryAttributeType.BranchItem);
				branchAttrs.AddAttribute("Changesets", EnumQueryAttributeType.BranchChangesets);

				sInfo.Objects.Add(EnumQueryObjectType.Branch, branchAttrs);
				sInfo.ObjectNames.Add("branch", EnumQueryObjectType.Branch);
				sInfo.ObjectAlias.Add("branches", EnumQueryObjectType.Branch);

				// Branches can be sorted by "id", "date" or "branchname".
				List<EnumQueryAttributeType> branchOrderby = new List<EnumQueryAttributeType>();
				branchOrderby.Add(EnumQueryAttributeType.Id);
				branchOrderby.Add(EnumQueryAttributeType.Date);
				branchOrderby.Add(EnumQueryAttributeType.BranchName);

				sInfo.SortingFields.Add(EnumQueryObjectType.Branch, branchOrderby);

				// Attribute types
				ObjectTypeAttributes aetAttrs = new ObjectTypeAttributes();

				aetAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				aetAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				aetAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				aetAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				aetAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				aetAttrs.AddAttribute("Name", EnumQueryAttributeType.AttributeEntityName);
				aetAttrs.AddAttribute("Source", EnumQueryAttributeType.AttributeEntitySource);
				aetAttrs.AddAttribute("Value", EnumQueryAttributeType.AttributeEntityValue);

				aetAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				aetAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				aetAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				aetAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				aetAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				sInfo.Objects.Add(EnumQueryObjectType.AttributeEntity, aetAttrs);
				sInfo.ObjectNames.Add("attributetype", EnumQueryObjectType.AttributeEntity);
				sInfo.ObjectAlias.Add("attributetypes", EnumQueryObjectType.AttributeEntity);
				sInfo.ObjectAlias.Add("attributeentity", EnumQueryObjectType.AttributeEntity);
				sInfo.ObjectAlias.Add("attributeentities", EnumQueryObjectType.AttributeEntity);

				// Link types
				ObjectTypeAttributes ltAttrs = new ObjectTypeAttributes();

				ltAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				ltAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				ltAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				ltAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				ltAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				ltAttrs.AddAttribute("Name", EnumQueryAttributeType.LinkEntityName);
				ltAttrs.AddAttribute("Source", EnumQueryAttributeType.LinkEntitySource);
				ltAttrs.AddAttribute("Destination", EnumQueryAttributeType.LinkEntityDestination);

				sInfo.Objects.Add(EnumQueryObjectType.LinkEntity, ltAttrs);
				sInfo.ObjectNames.Add("linktype", EnumQueryObjectType.LinkEntity);
				sInfo.ObjectAlias.Add("linktypes", EnumQueryObjectType.LinkEntity);
				sInfo.ObjectAlias.Add("linkentity", EnumQueryObjectType.LinkEntity);
				sInfo.ObjectAlias.Add("linkentities", EnumQueryObjectType.LinkEntity);

				// Changeset
				ObjectTypeAttributes csAttrs = new ObjectTypeAttributes();

				csAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				csAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				csAttrs.AddAttribute("ChangesetId", EnumQueryAttributeType.ChangesetId);
				csAttrs.AddAttribute("Branch", EnumQueryAttributeType.ChangesetBranch);
				csAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				csAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				csAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				csAttrs.AddAttribute("Attribute", EnumQueryAttributeType.AttributeTypeCommon);
				csAttrs.AddAttribute("AttrValue", EnumQueryAttributeType.AttributeValueCommon);

				csAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				csAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				csAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				csAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				csAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				csAttrs.AddAttribute("OnlyWithRevisions", EnumQueryAttributeType.ChangesetOnlyWithRevisions);
				csAttrs.AddAttribute("Parent", EnumQueryAttributeType.ChangesetParent);
				csAttrs.AddAttribute("ReturnParent", EnumQueryAttributeType.ChangesetReturnParent);

				sInfo.Objects.Add(EnumQueryObjectType.Changeset, csAttrs);
				sInfo.ObjectNames.Add("changeset", EnumQueryObjectType.Changeset);
				sInfo.ObjectAlias.Add("changesets", EnumQueryObjectType.Changeset);

				// Changesets can be sorted by "id", "date" or "changesetid".
				List<EnumQueryAttributeType> changesetOrderBy = new List<EnumQueryAttributeType>();
				changesetOrderBy.Add(EnumQueryAttributeType.Id);
				changesetOrderBy.Add(EnumQueryAttributeType.Date);
				changesetOrderBy.Add(EnumQueryAttributeType.ChangesetId);

				sInfo.SortingFields.Add(EnumQueryObjectType.Changeset, changesetOrderBy);

				// Shelve 
				ObjectTypeAttributes shvAttrs = new ObjectTypeAttributes();

				shvAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				shvAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				shvAttrs.AddAttribute("ShelveId", EnumQueryAttributeType.ShelveId);
				// A shelve's Parent reuses the ChangesetParent type rather than a type of its own.
				shvAttrs.AddAttribute("Parent", EnumQueryAttributeType.ChangesetParent);
				shvAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				shvAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				shvAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				shvAttrs.AddAttribute("Attribute", EnumQueryAttributeType.AttributeTypeCommon);
				shvAttrs.AddAttribute("AttrValue", EnumQueryAttributeType.AttributeValueCommon);

				shvAttrs.AddAttribute("ReplSrcServer", EnumQueryAttributeType.ObjReplicationSourceServer);
				shvAttrs.AddAttribute("ReplSrcRepository", EnumQueryAttributeType.ObjReplicationSourceRepository);
				shvAttrs.AddAttribute("ReplSrcId", EnumQueryAttributeType.ObjReplicationSourceId);
				shvAttrs.AddAttribute("ReplLogId", EnumQueryAttributeType.ObjReplicationLogId);
				shvAttrs.AddAttribute("ReplSrcDate", EnumQueryAttributeType.ObjReplicationSourceDate);

				sInfo.Objects.Add(EnumQueryObjectType.Shelve, shvAttrs);
				sInfo.ObjectNames.Add("shelve", EnumQueryObjectType.Shelve);
				sInfo.ObjectAlias.Add("shelves", EnumQueryObjectType.Shelve);

				// User
				ObjectTypeAttributes userAttrs = new ObjectTypeAttributes();

				// The user table has no ID or GUID entry, and User has no sorting list.
				userAttrs.AddAttribute("Name", EnumQueryAttributeType.UserName);
				userAttrs.AddAttribute("Code", EnumQueryAttributeType.UserCode);
				userAttrs.AddAttribute("Active", EnumQueryAttributeType.UserActive);
				userAttrs.AddAttribute("Group", EnumQueryAttributeType.UserGroup);

				sInfo.Objects.Add(EnumQueryObjectType.User, userAttrs);
				sInfo.ObjectNames.Add("user", EnumQueryObjectType.User);
				sInfo.ObjectAlias.Add("users", EnumQueryObjectType.User);

				// Link 

				ObjectTypeAttributes linkAttrs = new ObjectTypeAttributes();

				linkAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				linkAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				linkAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				linkAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				linkAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				linkAttrs.AddAttribute("Type", EnumQueryAttributeType.LinkType);
				linkAttrs.AddAttribute("SrcObj", EnumQueryAttributeType.LinkSrcObj);
				linkAttrs.AddAttribute("DstObj", EnumQueryAttributeType.LinkDstObj);

				sInfo.Objects.Add(EnumQueryObjectType.Link, linkAttrs);
				sInfo.ObjectNames.Add("link", EnumQueryObjectType.Link);
				sInfo.ObjectAlias.Add("links", EnumQueryObjectType.Link);

				// Merge

				ObjectTypeAttributes mergeAttrs = new ObjectTypeAttributes();

				mergeAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				mergeAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				mergeAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				mergeAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				mergeAttrs.AddAttribute("Type", EnumQueryAttributeType.LinkType);

				mergeAttrs.AddAttribute("SrcBranch", EnumQueryAttributeType.MergeSrcBranch);
				mergeAttrs.AddAttribute("DstBranch", EnumQueryAttributeType.MergeDstBranch);

				mergeAttrs.AddAttribute("SrcChangeset", EnumQueryAttributeType.MergeSrcChangeset);
				mergeAttrs.AddAttribute("DstChangeset", EnumQueryAttributeType.MergeDstChangeset);

				sInfo.Objects.Add(EnumQueryObjectType.Merge, mergeAttrs);
				sInfo.ObjectNames.Add("merge", EnumQueryObjectType.Merge);
				sInfo.ObjectAlias.Add("merges", EnumQueryObjectType.Merge);

				ObjectTypeAttributes attrAttrs = new ObjectTypeAttributes();

				attrAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				attrAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);

				attrAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				attrAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				attrAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				attrAttrs.AddAttribute("Type", EnumQueryAttributeType.AttributeType);
				attrAttrs.AddAttribute("SrcObj", EnumQueryAttributeType.AttributeSrcObj);
				attrAttrs.AddAttribute("Value", EnumQueryAttributeType.AttributeValue);

				sInfo.Objects.Add(EnumQueryObjectType.Attribute, attrAttrs);
				sInfo.ObjectNames.Add("attribute", EnumQueryObjectType.Attribute);
				sInfo.ObjectAlias.Add("attributes", EnumQueryObjectType.Attribute);
				sInfo.ObjectAlias.Add("attr", EnumQueryObjectType.Attribute);

				ObjectTypeAttributes rmAttrs = new ObjectTypeAttributes();

				rmAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				rmAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				// DirRev on removed entries shares the MoveSrcDirRev type with SrcDirRev on moved
				// entries. Changeset, Branch, Item and ItemId reuse the revision attribute types.
				rmAttrs.AddAttribute("DirRev", EnumQueryAttributeType.MoveSrcDirRev);
				rmAttrs.AddAttribute("Changeset", EnumQueryAttributeType.RevisionChangeset);
				rmAttrs.AddAttribute("Branch", EnumQueryAttributeType.RevisionBranch);
				rmAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				rmAttrs.AddAttribute("Item", EnumQueryAttributeType.RevisionItem);
				rmAttrs.AddAttribute("ItemId", EnumQueryAttributeType.RevisionItemId);

				sInfo.Objects.Add(EnumQueryObjectType.RemovedRealization, rmAttrs);
				sInfo.ObjectNames.Add("removed", EnumQueryObjectType.RemovedRealization);
				sInfo.ObjectAlias.Add("rm", EnumQueryObjectType.RemovedRealization);

				ObjectTypeAttributes movAttrs = new ObjectTypeAttributes();

				movAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				movAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				movAttrs.AddAttribute("SrcDirRev", EnumQueryAttributeType.MoveSrcDirRev);
				movAttrs.AddAttribute("SrcChangeset", EnumQueryAttributeType.MoveSrcChangeset);
				movAttrs.AddAttribute("SrcBranch", EnumQueryAttributeType.MoveSrcBranch);
				movAttrs.AddAttribute("DstDirRev", EnumQueryAttributeType.MoveDstDirRev);
				movAttrs.AddAttribute("DstChangeset", EnumQueryAttributeType.MoveDstChangeset);
				movAttrs.AddAttribute("DstBranch", EnumQueryAttributeType.MoveDstBranch);
				movAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				movAttrs.AddAttribute("Item", EnumQueryAttributeType.RevisionItem);
				movAttrs.AddAttribute("ItemId", EnumQueryAttributeType.RevisionItemId);

				sInfo.Objects.Add(EnumQueryObjectType.MoveRealization, movAttrs);
				sInfo.ObjectNames.Add("moved", EnumQueryObjectType.MoveRealization);
				sInfo.ObjectAlias.Add("mv", EnumQueryObjectType.MoveRealization);

				ObjectTypeAttributes sourceAttrs = new ObjectTypeAttributes();

				// A replication source's ID maps to SourceId, not the common Id type. Its Server
				// and RepositoryName types are reused by the replication log table below.
				sourceAttrs.AddAttribute("ID", EnumQueryAttributeType.SourceId);
				sourceAttrs.AddAttribute("Server", EnumQueryAttributeType.SourceServer);
				sourceAttrs.AddAttribute("RepositoryName", EnumQueryAttributeType.SourceRepository);

				sInfo.Objects.Add(EnumQueryObjectType.ReplicationSource, sourceAttrs);
				sInfo.ObjectNames.Add("replicationsource", EnumQueryObjectType.ReplicationSource);
				sInfo.ObjectAlias.Add("replsource", EnumQueryObjectType.ReplicationSource);
				sInfo.ObjectAlias.Add("source", EnumQueryObjectType.ReplicationSource);

				ObjectTypeAttributes logAttrs = new ObjectTypeAttributes();

				// The replication log's ID likewise has a type of its own, ReplicationLogId.
				logAttrs.AddAttribute("ID", EnumQueryAttributeType.ReplicationLogId);
				logAttrs.AddAttribute("Date", EnumQueryAttributeType.ReplicationLogDate);
				logAttrs.AddAttribute("Owner", EnumQueryAttributeType.ReplicationLogOwner);
				logAttrs.AddAttribute("Package", EnumQueryAttributeType.ReplicationLogPackage);
				logAttrs.AddAttribute("Branch", EnumQueryAttributeType.ReplicationLogBranch);
				logAttrs.AddAttribute("Server", EnumQueryAttributeType.SourceServer);
				logAttrs.AddAttribute("RepositoryName", EnumQueryAttributeType.SourceRepository);

				sInfo.Objects.Add(EnumQueryObjectType.ReplicationLog, logAttrs);
				sInfo.ObjectNames.Add("replicationlog", EnumQueryObjectType.ReplicationLog);
				sInfo.ObjectAlias.Add("replication", EnumQueryObjectType.ReplicationLog);

				// Reviews

				ObjectTypeAttributes reviewAttrs = new ObjectTypeAttributes();

				reviewAttrs.AddAttribute("Id", EnumQueryAttributeType.Id);
				reviewAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);
				reviewAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				reviewAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				reviewAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				reviewAttrs.AddAttribute("Title", EnumQueryAttributeType.ReviewTitle);
				// Reviewer and Assignee are two names for the same ReviewAssignee type.
				reviewAttrs.AddAttribute("Reviewer", EnumQueryAttributeType.ReviewAssignee);
				reviewAttrs.AddAttribute("Assignee", EnumQueryAttributeType.ReviewAssignee);
				reviewAttrs.AddAttribute("Status", EnumQueryAttributeType.ReviewStatus);
				reviewAttrs.AddAttribute("Target", EnumQueryAttributeType.ReviewTarget);
				reviewAttrs.AddAttribute("TargetId", EnumQueryAttributeType.ReviewTargetId);
				reviewAttrs.AddAttribute("TargetType", EnumQueryAttributeType.ReviewTargetType);

				sInfo.Objects.Add(EnumQueryObjectType.Review, reviewAttrs);
				sInfo.ObjectNames.Add("review", EnumQueryObjectType.Review);
				sInfo.ObjectAlias.Add("reviews", EnumQueryObjectType.Review);

				// Reviews can be sorted by "date", "modifieddate" or "status".
				List<EnumQueryAttributeType> reviewOrderBy = new List<EnumQueryAttributeType>();

				reviewOrderBy.Add(EnumQueryAttributeType.Date);
				// No review attribute maps to ReviewModifiedDate, so it can be named only in an
				// order-by, written as "modifieddate".
				reviewOrderBy.Add(EnumQueryAttributeType.ReviewModifiedDate);
				reviewOrderBy.Add(EnumQueryAttributeType.ReviewStatus);

				sInfo.SortingFields.Add(EnumQueryObjectType.Review, reviewOrderBy);

				// Review comments

				ObjectTypeAttributes reviewCommentAttrs = new ObjectTypeAttributes();

				reviewCommentAttrs.AddAttribute("Id", EnumQueryAttributeType.Id);
				reviewCommentAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);
				reviewCommentAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				reviewCommentAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				reviewCommentAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				reviewCommentAttrs.AddAttribute("RevisionId", EnumQueryAttributeType.CommentRevisionId);
				reviewCommentAttrs.AddAttribute("ReviewId", EnumQueryAttributeType.CommentReviewId);
				// ReviewId and Review both map to CommentReviewId.
				reviewCommentAttrs.AddAttribute("Review", EnumQueryAttributeType.CommentReviewId);
				reviewCommentAttrs.AddAttribute("Location", EnumQueryAttributeType.CommentLocationSpec);

				sInfo.Objects.Add(EnumQueryObjectType.ReviewComment, reviewCommentAttrs);
				sInfo.ObjectNames.Add("reviewcomment", EnumQueryObjectType.ReviewComment);
				sInfo.ObjectAlias.Add("reviewcomments", EnumQueryObjectType.ReviewComment);
				sInfo.ObjectAlias.Add("revcomm", EnumQueryObjectType.ReviewComment);
				sInfo.ObjectAlias.Add("revcom", EnumQueryObjectType.ReviewComment);
				sInfo.ObjectAlias.Add("rc", EnumQueryObjectType.ReviewComment);

				// Change review comments

				ObjectTypeAttributes changeReviewCommentAttrs = new ObjectTypeAttributes();

				changeReviewCommentAttrs.AddAttribute("Id", EnumQueryAttributeType.Id);
				changeReviewCommentAttrs.AddAttribute("GUID", EnumQueryAttributeType.Guid);
				changeReviewCommentAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				changeReviewCommentAttrs.AddAttribute("Comment", EnumQueryAttributeType.Comment);
				changeReviewCommentAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);
				changeReviewCommentAttrs.AddAttribute("RevisionId", EnumQueryAttributeType.CommentRevisionId);
				changeReviewCommentAttrs.AddAttribute("ReviewId", EnumQueryAttributeType.CommentReviewId);
				changeReviewCommentAttrs.AddAttribute("Review", EnumQueryAttributeType.CommentReviewId);
				changeReviewCommentAttrs.AddAttribute("Location", EnumQueryAttributeType.CommentLocationSpec);
				// Change review comments repeat the review comment table and add Parent, Type,
				// Changeset and AppliedInChangeset.
				changeReviewCommentAttrs.AddAttribute("Parent", EnumQueryAttributeType.CommentParentId);
				changeReviewCommentAttrs.AddAttribute("Type", EnumQueryAttributeType.CommentType);
				changeReviewCommentAttrs.AddAttribute("Changeset", EnumQueryAttributeType.CommentChangesetId);
				changeReviewCommentAttrs.AddAttribute("AppliedInChangeset", EnumQueryAttributeType.CommentAppliedInChangesetId);

				sInfo.Objects.Add(EnumQueryObjectType.ChangeReviewComment, changeReviewCommentAttrs);
				sInfo.ObjectNames.Add("changereviewcomment", EnumQueryObjectType.ChangeReviewComment);
				sInfo.ObjectAlias.Add("changereviewcomments", EnumQueryObjectType.ChangeReviewComment);
				sInfo.ObjectAlias.Add("crc", EnumQueryObjectType.ChangeReviewComment);

				// Secured paths

				ObjectTypeAttributes securedPathAttrs = new ObjectTypeAttributes();

				securedPathAttrs.AddAttribute("ID", EnumQueryAttributeType.Id);
				securedPathAttrs.AddAttribute("Path", EnumQueryAttributeType.SecuredPath);
				securedPathAttrs.AddAttribute("Tag", EnumQueryAttributeType.SecuredPathTag);
				securedPathAttrs.AddAttribute("Date", EnumQueryAttributeType.Date);
				securedPathAttrs.AddAttribute("Owner", EnumQueryAttributeType.Owner);

				// Secured paths have no GUID attribute and no sorting list, so they accept only
				// the default order.
				sInfo.Objects.Add(EnumQueryObjectType.SecuredPath, securedPathAttrs);
				sInfo.ObjectNames.Add("securedpath", EnumQueryObjectType.SecuredPath);
				sInfo.ObjectAlias.Add("securedpaths", EnumQueryObjectType.SecuredPath);
				sInfo.ObjectAlias.Add("secpath", EnumQueryObjectType.SecuredPath);
				sInfo.ObjectAlias.Add("secpaths", EnumQueryObjectType.SecuredPath);
				sInfo.ObjectAlias.Add("sp", EnumQueryObjectType.SecuredPath);

				// By this point every registered type has an attribute table and at least one
				// name. The four sorting lists are the only order-by rules that
				// GetOrderByFieldType consults.
				return sInfo;
			}
		}
	}
}
