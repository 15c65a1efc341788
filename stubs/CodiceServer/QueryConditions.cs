// Stand-in for the version-control server's find queries over code reviews and attribute types: the objects of the
// query's type in the repository that meet its conditions (field comparisons joined by AND, which binds first, and OR;
// LIKE with % for any text; BETWEEN), in the order they were made. Queries of other object types are not served.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Codice.CM.Common;

namespace CodiceServer
{
    static class QueryConditions
    {
        internal static object Find(Repository repository, Query query)
        {
            switch (query.ObjectType)
            {
                case EnumQueryObjectType.Review:
                    return repository.Reviews.FindAll(review => Meets(query.Conditions, review, ReviewField));
                case EnumQueryObjectType.AttributeEntity:
                    return repository.Attributes.FindAll(att => Meets(query.Conditions, att, AttributeField));
                default:
                    throw new NotSupportedException();
            }
        }

        static bool Meets<T>(GenericCondition condition, T obj, Func<T, EnumQueryAttributeType, object> field)
            where T : RepObjectInfo
        {
            if (condition == null)
                return true;

            bool result = false;
            Predicate predicate = condition as Predicate;
            if (predicate != null)
            {
                result = Compare(predicate.Operator, Value(obj, predicate.FieldType, field), predicate.Object1.SolvedValue,
                    predicate.isBetween() ? predicate.Object2.SolvedValue : null);
            }
            else
            {
                Condition conditions = (Condition)condition;
                bool all = true;
                for (int i = 0; i < conditions.Conditions.Count; i++)
                {
                    all &= Meets(conditions.Conditions[i], obj, field);
                    if (i < conditions.Operators.Count && conditions.Operators[i] == "AND")
                        continue;

                    result |= all;
                    all = true;
                }
            }

            return result != condition.IsNegated;
        }

        static object Value<T>(T obj, EnumQueryAttributeType type, Func<T, EnumQueryAttributeType, object> field)
            where T : RepObjectInfo
        {
            switch (type)
            {
                case EnumQueryAttributeType.Id: return obj.Id;
                case EnumQueryAttributeType.Guid: return obj.GUID;
                case EnumQueryAttributeType.Comment: return obj.Comment;
                case EnumQueryAttributeType.Owner: return obj.Owner.Data;
                case EnumQueryAttributeType.Date: return obj.UtcTimeStamp;
                default: return field(obj, type);
            }
        }

        static object ReviewField(ReviewInfo review, EnumQueryAttributeType type)
        {
            switch (type)
            {
                case EnumQueryAttributeType.ReviewTitle: return review.Title;
                case EnumQueryAttributeType.ReviewAssignee: return review.Assignee == null ? null : review.Assignee.Data;
                case EnumQueryAttributeType.ReviewStatus: return review.StatusId;
                case EnumQueryAttributeType.ReviewTargetId: return review.TargetId;
                case EnumQueryAttributeType.ReviewTargetType: return (int)review.TargetType;
                default: throw new NotSupportedException(type.ToString());
            }
        }

        static object AttributeField(AttributeInfo attribute, EnumQueryAttributeType type)
        {
            if (type != EnumQueryAttributeType.AttributeEntityName)
                throw new NotSupportedException(type.ToString());

            return attribute.Name;
        }

        // Text compares without case.
        static bool Compare(string op, object field, object value, object upTo)
        {
            if (op == "like")
            {
                string pattern = "^" + Regex.Escape(Convert.ToString(value)).Replace("%", ".*") + "$";
                return field != null && Regex.IsMatch((string)field, pattern, RegexOptions.IgnoreCase);
            }

            if (upTo != null)
                return Order(field, value) >= 0 && Order(field, upTo) <= 0;

            int order = Order(field, value);
            switch (op)
            {
                case "=": return order == 0;
                case "!=":
                case "<>": return order != 0;
                case "<": return order < 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                case ">=": return order >= 0;
                default: throw new NotSupportedException(op);
            }
        }

        static int Order(object field, object value)
        {
            if (field == null || value == null)
                return field == value ? 0 : -1;

            if (field is string)
                return string.Compare((string)field, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);

            return ((IComparable)field).CompareTo(Convert.ChangeType(value, field.GetType()));
        }
    }
}
