/*
 * Checks that the value of each find-query predicate has the type its field needs, and stores a
 * resolved form in PredicateValue.SolvedValue. CheckAttribute handles values that can be checked
 * from the text alone: integers, strings, GUIDs, dates, booleans and fixed keywords.
 * ResolveAtributteForRepository turns object specs and user names into ids through three
 * interfaces the caller supplies. A wrong value raises CmException with a message key, the value,
 * the field name, the whole query and a hint of what was expected. Both dispatchers can rewrite
 * pred.FieldType, and field types neither switch lists are left untouched.
 */
using System;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.CM.Common
{
    public static class AttributeChecker
    {
        /// <summary>
        /// Parses spec text into typed spec objects. The resolvers below treat a null result as a
        /// malformed spec and reject it with INCORRECTSPEC.
        /// </summary>
        public interface ISpecGenerator
        {
            BranchSpec GenBranchSpec(string spec);
            LinkEntitySpec GenLinkEntitySpec(string spec);
            AttributeSpec GenAttributeSpec(string spec);
            ObjectSpec GetObjectSpec(string spec);
            BaseRevSpec GenRevSpec(string spec);
            ItemSpec GenItemSpec(string spec);
        }

        /// <summary>
        /// Maps a parsed spec to its object id. Branch, revision and review-target resolution treat
        /// a return of -1 as "not found".
        /// </summary>
        public interface IObjectSpecResolver
        {
            long GetObjectId(ObjectSpec spec);
        }

        /// <summary>
        /// Looks up user SEIDs. CheckAndResolveOwner treats a null result from either method as an
        /// unknown user.
        /// </summary>
        public interface ISeidResolver
        {
            SEID GetCurrentUser();
            SEID GetSEIDFromName(string userName);
        }

        /// <summary>
        /// Chooses a check from the predicate's field type. Each check either throws CmException or
        /// leaves the validated or converted value in val.SolvedValue, except CheckLong and
        /// CheckString, which only validate.
        /// </summary>
        public static void CheckAttribute(
            Predicate pred, PredicateValue val, string stringQuery, string customDateFormat)
        {
            switch(pred.FieldType)
            {
                case EnumQueryAttributeType.Id:
                case EnumQueryAttributeType.ObjReplicationSourceId:
                case EnumQueryAttributeType.ObjReplicationLogId:
                case EnumQueryAttributeType.RevisionSize:
                case EnumQueryAttributeType.RevisionChangeset:
                case EnumQueryAttributeType.RevisionItemId:
                case EnumQueryAttributeType.MarkerChangeset:
                case EnumQueryAttributeType.MergeSrcChangeset:
                case EnumQueryAttributeType.MergeDstChangeset:
                case EnumQueryAttributeType.ChangesetId:
                case EnumQueryAttributeType.MoveSrcChangeset:
                case EnumQueryAttributeType.MoveDstChangeset:
                case EnumQueryAttributeType.SourceId:
                case EnumQueryAttributeType.ReplicationLogId:
                case EnumQueryAttributeType.RevisionShelve:
                    CheckLong(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.RevisionWokspaceCheckoutId:
                    CheckGuid(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.Comment:
                case EnumQueryAttributeType.AttributeValueCommon:
                case EnumQueryAttributeType.ObjReplicationSourceServer:
                case EnumQueryAttributeType.ObjReplicationSourceRepository:
                case EnumQueryAttributeType.MarkerName:
                case EnumQueryAttributeType.BranchName:
                case EnumQueryAttributeType.AttributeEntityName:
                case EnumQueryAttributeType.AttributeEntityValue:
                case EnumQueryAttributeType.AttributeValue:
                case EnumQueryAttributeType.LinkEntityName:
                case EnumQueryAttributeType.UserCode:
                case EnumQueryAttributeType.SourceServer:
                case EnumQueryAttributeType.SourceRepository:
                    CheckString(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.Date:
                case EnumQueryAttributeType.ObjReplicationSourceDate:
                case EnumQueryAttributeType.BranchChangesets:
                case EnumQueryAttributeType.ReplicationLogDate:
                    CheckDate(pred.FieldName, val, stringQuery, customDateFormat);
                    break;
                case EnumQueryAttributeType.UserActive:
                case EnumQueryAttributeType.ReplicationLogPackage:
                case EnumQueryAttributeType.ChangesetOnlyWithRevisions:
                case EnumQueryAttributeType.RevisionArchived:
                case EnumQueryAttributeType.RevisionReturnParent:
                case EnumQueryAttributeType.ChangesetReturnParent:
                case EnumQueryAttributeType.UserGroup:
                    CheckBoolean(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.RevisionType:
                    CheckAndResolveRevisionType(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.ReviewStatus:
                    CheckAndResolveReviewStatus(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.ReviewTargetType:
                    CheckAndResolveReviewTargetType(pred.FieldName, val, stringQuery);
                    break;
                case EnumQueryAttributeType.ShelveId:
                    // Only equality on a shelve id is resolved: the predicate becomes a
                    // ChangesetId comparison against the negated number. Other operators only
                    // require an integer and keep the ShelveId field type.
                    if (pred.Operator=="=")
                    {
                        pred.FieldType=EnumQueryAttributeType.ChangesetId;
                        CheckAndResolveShelveId(pred.FieldName, val, stringQuery);
                    }
                    else
                        CheckLong(pred.FieldName,val,stringQuery);
                    break;
                case EnumQueryAttributeType.CommentType:
                    CheckAndResolveReviewCommentType(pred.FieldName, val, stringQuery);
                    break;
            }
        }

        /// <summary>
        /// Resolves values that need repository or user lookups, using the generator, resolver and
        /// SEID resolver passed in. Most cases accept either a numeric id, which is kept as it is,
        /// or spec text that is parsed and then resolved.
        /// </summary>
        public static void ResolveAtributteForRepository(Predicate pred,
            PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver,
            ISeidResolver seidNameResolver)
        {
            switch (pred.FieldType)
            {
                case EnumQueryAttributeType.RevisionBranch:
                case EnumQueryAttributeType.BranchParent:
                case EnumQueryAttributeType.MarkerBranch:
                case EnumQueryAttributeType.ChangesetBranch:
                case EnumQueryAttributeType.MoveSrcBranch:
                case EnumQueryAttributeType.MoveDstBranch:
                case EnumQueryAttributeType.MergeSrcBranch:
                case EnumQueryAttributeType.MergeDstBranch:
                case EnumQueryAttributeType.ReplicationLogBranch:
                    CheckAndResolveBranch(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.RevisionParent:
                case EnumQueryAttributeType.MoveSrcDirRev:
                case EnumQueryAttributeType.MoveDstDirRev:
                case EnumQueryAttributeType.MergeSrcRev:
                case EnumQueryAttributeType.MergeDstRev:
                    CheckAndResolveRevision(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.RevisionItem:
                    CheckAndResolveItem(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.LinkType:
                    CheckAndResolveLink(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.AttributeTypeCommon:
                case EnumQueryAttributeType.AttributeType:
                    CheckAndResolveAttribute(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.AttributeEntitySource:
                case EnumQueryAttributeType.AttributeSrcObj:
                case EnumQueryAttributeType.LinkEntitySource:
                case EnumQueryAttributeType.LinkEntityDestination:
                case EnumQueryAttributeType.LinkSrcObj:
                case EnumQueryAttributeType.LinkDstObj:
                    CheckAndResolveObjectSpec(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
                case EnumQueryAttributeType.Owner:
                case EnumQueryAttributeType.ReplicationLogOwner:
                case EnumQueryAttributeType.ReviewAssignee:
                    CheckAndResolveOwner(pred.FieldName, val, stringQuery, seidNameResolver);
                    break;
                // The field type is rewritten to UserCode before the name is resolved, so the
                // predicate then compares against the SEID data that CheckAndResolveOwner stores.
                case EnumQueryAttributeType.UserName:
                    pred.FieldType = EnumQueryAttributeType.UserCode;
                    CheckAndResolveOwner(pred.FieldName, val, stringQuery, seidNameResolver);
                    break;
                case EnumQueryAttributeType.ReviewTarget:
                    CheckAndResolveReviewTargetObjectSpec(pred.FieldName, val, stringQuery, specGen, specResolver);
                    break;
            }
        }

        /// <summary>
        /// Only a boxed long passes. Any other boxed type, such as an int, fails with the "integer"
        /// hint.
        /// </summary>
        static void CheckLong(string name, PredicateValue val, string stringQuery)
    {
        if (!(val.QueryValue is long))
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "integer");
    }

    static void CheckString(string name, PredicateValue val, string stringQuery)
    {
        if (!(val.QueryValue is string))
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "string");
    }

    /// <summary>
    /// The value must be a string that the Guid constructor accepts. Any exception it throws is
    /// reported with the same "guid" type error, and the parsed Guid becomes the solved value.
    /// </summary>
    static void CheckGuid(string name, PredicateValue val, string stringQuery)
    {
        if (!(val.QueryValue is string))
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "guid");

        try
        {
            val.SolvedValue = new Guid((string)val.QueryValue);
        }
        catch (Exception)
        {
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "guid");
        }
    }

    /// <summary>
    /// The order of steps matters. A recognised date constant is translated and returned at once.
    /// Otherwise a non-empty customDateFormat forces an exact parse with the invariant culture, and
    /// without one DateTime.Parse uses the current culture. Only FormatException is turned into a
    /// CmException.
    /// </summary>
    static void CheckDate(
        string name, PredicateValue val, string stringQuery, string customDateFormat)
    {
        if (!(val.QueryValue is string))
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "date");

        DateTime parsedDate;

        try
        {
            if (DateConstants.IsDateConstant((string)val.QueryValue))
            {
                val.SolvedValue = DateConstants.TranlateDateConstant((string)val.QueryValue);
                return;
            }

            if (!string.IsNullOrEmpty(customDateFormat))
            {
                parsedDate = DateTime.ParseExact(
                    (string)val.QueryValue,
                    customDateFormat,
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                parsedDate = DateTime.Parse((string)val.QueryValue);
            }

            // ToUniversalTime treats a parsed value of unspecified kind as local time, so the
            // stored date is the UTC equivalent of the local reading.
            val.SolvedValue = parsedDate.ToUniversalTime();
        }
        catch (FormatException ex)
        {
            throw new CmException(ex,
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "date");
        }
    }

    /// <summary>
    /// The string is lowercased before matching, so "Yes" and "Y" become "T" and "NO" becomes "F".
    /// The solved value is the one-letter string, not a bool.
    /// </summary>
    static void CheckBoolean(string name, PredicateValue val, string stringQuery)
    {
        if (!(val.QueryValue is string))
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG",
                val.QueryValue, name, stringQuery, "string");
        string strWithLower = ((string)val.QueryValue).ToLowerInvariant();
        if (strWithLower == "t" || strWithLower == "true" || strWithLower == "y" || strWithLower == "yes")
            val.SolvedValue = "T";
        else if (strWithLower == "f" || strWithLower == "false" || strWithLower == "n" || strWithLower == "no")
            val.SolvedValue = "F";
        else
            throw new CmException(
                "FIND_ATTR_TYPE_WRONG_VALUE",
                val.QueryValue, name, stringQuery, "true, false");
    }

        /// <summary>
        /// CheckLong runs first so that the cast to long is safe. For example, 7 becomes -7.
        /// </summary>
        static void CheckAndResolveShelveId(
            string name,
            PredicateValue val,
            string stringQuery)
        {
            CheckLong(name, val, stringQuery);
            val.SolvedValue = -(long)val.QueryValue;
        }

        /// <summary>
        /// A numeric value skips spec parsing and is used as the id. A spec that resolves to -1 is
        /// stored as -2, and every other id is stored unchanged.
        /// </summary>
        static void CheckAndResolveBranch(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;

            string spec = (string)val.QueryValue;

            BranchSpec branchSpec = specGen.GenBranchSpec(spec);

            if (branchSpec == null)
                throw new CmException("INCORRECTSPEC", spec);

            long resolvedId = specResolver.GetObjectId(branchSpec);

            val.SolvedValue = (resolvedId != -1) ? resolvedId : -2;
        }

        /// <summary>
        /// Unlike branches and revisions, the resolver's id is stored as it is, including -1.
        /// </summary>
        static void CheckAndResolveLink(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;

            string spec = (string)val.QueryValue;

            LinkEntitySpec linkSpec = specGen.GenLinkEntitySpec(spec);

            if (linkSpec == null)
                throw new CmException("INCORRECTSPEC", spec);

            val.SolvedValue = specResolver.GetObjectId(linkSpec);
        }

        /// <summary>
        /// Same flow as link resolution: a numeric id is kept, and otherwise the attribute spec is
        /// parsed and its resolved id is stored without remapping.
        /// </summary>
        static void CheckAndResolveAttribute(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;

            string spec = (string)val.QueryValue;

            AttributeSpec attrSpec = specGen.GenAttributeSpec(spec);

            if (attrSpec == null)
                throw new CmException("INCORRECTSPEC", spec);

            val.SolvedValue = specResolver.GetObjectId(attrSpec);
        }

        /// <summary>
        /// GetObjectSpec may return any ObjectSpec, but only a RepObjectSpec is accepted. A null
        /// result also fails the type test and is reported as INCORRECTSPEC.
        /// </summary>
        static void CheckAndResolveObjectSpec(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;
            ObjectSpec resultSpec = specGen.GetObjectSpec((string)val.QueryValue);
            if (!(resultSpec is RepObjectSpec))
                throw new CmException("INCORRECTSPEC", val.QueryValue);
            val.SolvedValue = specResolver.GetObjectId(resultSpec);
        }

        /// <summary>
        /// Only changeset or branch specs are allowed, and an unresolved spec (-1) is an error here
        /// rather than being remapped. A changeset stores its csNumber, while a branch stores its
        /// resolved object id. A numeric value bypasses all of these checks.
        /// </summary>
        static void CheckAndResolveReviewTargetObjectSpec(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;
            ObjectSpec resultSpec = specGen.GetObjectSpec((string)val.QueryValue);
            if (!(resultSpec is ChangesetSpec) && !(resultSpec is BranchSpec))
                throw new CmException("FIND_ATTR_TYPE_WRONG_VALUE",
                    val.QueryValue, name, stringQuery, "<branch spec>, <changeset spec>");

            long resultObjectId = specResolver.GetObjectId(resultSpec);

            if (resultObjectId == -1)
                throw new CmException("SOT_SPEC_DOES_NOT_EXIST", val.QueryValue);

            if (resultSpec is ChangesetSpec)
                val.SolvedValue = (resultSpec as ChangesetSpec).csNumber;
            else
                val.SolvedValue = resultObjectId;
        }

        /// <summary>
        /// Same pattern as branch resolution: a parsed revision spec that resolves to -1 is stored
        /// as -2.
        /// </summary>
        static void CheckAndResolveRevision(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;

            string spec = (string)val.QueryValue;

            BaseRevSpec revSpec = specGen.GenRevSpec(spec);

            if (revSpec == null)
                throw new CmException("INCORRECTSPEC", spec);

            long revId = specResolver.GetObjectId(revSpec);

            val.SolvedValue = (revId != -1) ? revId : -2;
        }

        /// <summary>
        /// The item spec is parsed and its resolved id is stored unchanged.
        /// </summary>
        static void CheckAndResolveItem(
            string name, PredicateValue val, string stringQuery,
            ISpecGenerator specGen, IObjectSpecResolver specResolver)
        {
            if (CheckAndResolveObject(name, val, stringQuery)) return;

            string spec = (string)val.QueryValue;

            ItemSpec itemSpec = specGen.GenItemSpec(spec);

            if (itemSpec == null)
                throw new CmException("INCORRECTSPEC", spec);

            val.SolvedValue = specResolver.GetObjectId(itemSpec);
        }

        /// <summary>
        /// Shared first step of the spec resolvers. It rejects anything that is neither a string
        /// nor a long, and copies a long straight into SolvedValue. A false return guarantees that
        /// QueryValue is a string, which lets callers cast it.
        /// </summary>
        static bool CheckAndResolveObject(string name, PredicateValue val, string stringQuery)
        {
            if (!(val.QueryValue is string) && !(val.QueryValue is long))
                throw new CmException(
                    "FIND_ATTR_TYPE_WRONG",
                    val.QueryValue, name, stringQuery, "string or integer");

            if (val.QueryValue is long)
            {
                val.SolvedValue = val.QueryValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The keyword is matched without regard to case, so "TXT" resolves to 1, "bin" to 2 and
        /// "dir" to 0.
        /// </summary>
        static void CheckAndResolveRevisionType(
            string name, PredicateValue val, string stringQuery)
        {
            if (!(val.QueryValue is string))
                throw new CmException(
                    "FIND_ATTR_TYPE_WRONG",
                    val.QueryValue, name, stringQuery, "string");

            string valStr = ((string)val.QueryValue).ToLowerInvariant();
            switch (valStr)
            {
                case "bin":
                    val.SolvedValue = 2;
                    break;
                case "txt":
                    val.SolvedValue = 1;
                    break;
                case "dir":
                    val.SolvedValue = 0;
                    break;
                default:
                    throw new CmException(
                        "FIND_ATTR_TYPE_WRONG_VALUE",
                        val.QueryValue, name, stringQuery, "bin, txt, dir");
            }
        }

        /// <summary>
        /// "ME" in any letter case asks for the current user instead of a name lookup, so that text
        /// never reaches GetSEIDFromName. The SEID's Data, not the SEID object, is stored.
        /// </summary>
        static void CheckAndResolveOwner(
            string name, PredicateValue val, string stringQuery,
            ISeidResolver seidNameResolver)
        {
            if (!(val.QueryValue is string))
                throw new CmException(
                    "FIND_ATTR_TYPE_WRONG",
                    val.QueryValue, name, stringQuery, "string");

            string user = (string)val.QueryValue;

            SEID resolvedSeid = user.Equals("ME", StringComparison.InvariantCultureIgnoreCase) ?
                seidNameResolver.GetCurrentUser() : seidNameResolver.GetSEIDFromName(user);

            if (resolvedSeid == null)
                throw new CmException("NO_SUCH_USER", user);

            val.SolvedValue = resolvedSeid.Data;
        }

        /// <summary>
        /// The match ignores case: "Branch" resolves to 1 and "changeset" to 15.
        /// </summary>
        static void CheckAndResolveReviewTargetType(
            string name, PredicateValue val, string stringQuery)
        {
            if (!(val.QueryValue is string))
                throw new CmException(
                    "FIND_ATTR_TYPE_WRONG",
                    val.QueryValue, name, stringQuery, "string");

            string valStr = ((string)val.QueryValue).ToLowerInvariant();
            switch (valStr)
            {
                case "branch":
                    val.SolvedValue = 1;
                    break;
                case "changeset":
                    val.SolvedValue = 15;
                    break;
                default:
                    throw new CmException(
                        "FIND_ATTR_TYPE_WRONG_VALUE",
                        val.QueryValue, name, stringQuery, "branch, changeset");
            }
        }

        /// <summary>
        /// Text is trimmed and then tested against the three statuses in order. Each status matches
        /// either its digit or its localized label, ignoring case; for example, " 1 " trims to "1"
        /// and resolves to 1. The error hint lists the localized labels.
        /// </summary>
        static void CheckAndResolveReviewStatus(
            string name, PredicateValue val, string stringQuery)
        {
            if (val.QueryValue is int)
                return;

            if (!(val.QueryValue is string))
                return;

            string userStatus = ((string)val.QueryValue).Trim();

            string underReview = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ReviewStatusUnderReview);
            string reviewed = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ReviewStatusReviewed);
            string reworkRequired = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ReviewStatusReworkRequired);

            if (MatchReviewStatus(userStatus, underReview, 0))
            {
                val.SolvedValue = 0;
                return;
            }

            if (MatchReviewStatus(userStatus, reviewed, 1))
            {
                val.SolvedValue = 1;
                return;
            }

            if (MatchReviewStatus(userStatus, reworkRequired, 2))
            {
                val.SolvedValue = 2;
                return;
            }

            throw new CmException(
                "FIND_ATTR_TYPE_WRONG_VALUE",
                val.QueryValue, name, stringQuery, string.Format(
                    "{0}, {1}, {2} (or 0, 1, 2)",
                    underReview, reviewed, reworkRequired));
        }

        /// <summary>
        /// The text must name a CodeReviewCommentType member, ignoring case, and the member's byte
        /// value is stored as an int. On failure, the hint lists every member name.
        /// </summary>
        static void CheckAndResolveReviewCommentType(
            string name,
            PredicateValue val,
            string stringQuery)
        {
            if (!(val.QueryValue is string))
                throw new CmException("FIND_ATTR_TYPE_WRONG",
                    val.QueryValue, name, stringQuery, "string");

            CodeReviewCommentType type;

            if (TryParseCodeReviewCommentType(
                (string)val.QueryValue, true, out type))
            {
                val.SolvedValue = (int)(byte)type;
                return;
            }

            StringBuilder builder = new StringBuilder();
            foreach (byte value in Enum.GetValues(typeof(CodeReviewCommentType)))
                builder.AppendFormat("{0}, ", (CodeReviewCommentType)value);
            // Removes the trailing ", " left by the last AppendFormat.
            builder.Remove(builder.Length - 2, 2);

            throw new CmException(
                "FIND_ATTR_TYPE_WRONG_VALUE",
                val.QueryValue, name, stringQuery, builder);
        }

        /// <summary>
        /// type is set to Comment first so that the out parameter is assigned even when parsing
        /// fails. Enum.Parse also accepts numeric text, and any exception it throws makes the
        /// result false.
        /// </summary>
        static bool TryParseCodeReviewCommentType(
            string queryValue, bool ignoreCase, out CodeReviewCommentType type)
        {
            type = CodeReviewCommentType.Comment;

            try
            {
                type = (CodeReviewCommentType)Enum.Parse(
                    typeof(CodeReviewCommentType), queryValue, ignoreCase);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The digit comparison is an exact match (for example, "2" matches status number 2). The
        /// label comparison uses the invariant culture and ignores case.
        /// </summary>
        static bool MatchReviewStatus(string userStatusString,
            string statusString, int statusNumber)
        {
            return userStatusString.Equals(statusNumber.ToString()) ||
                string.Compare(
                    userStatusString, statusString,
                    StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
