/*
 * Converts query objects and query results to and from the binary wire format used by
 * PlasticBinaryWriter and PlasticBinaryReader. A query is written as its repository list, object
 * name and type, and then a recursive tree of conditions and predicates. The version byte decides
 * whether the paging and ordering tail follows. Results are written as a type byte followed by a
 * type-specific array. Most arrays are written with a SerializedObjectManager that shares a SEID
 * Hashtable, and that table is written after all the items. On reading, the SEID table is read
 * after the items and used to resolve each item's Owner fields, so every serializer and its
 * deserializer must keep exactly the same field order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;

using Codice.Utils;
using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// Holds no state; every call builds its own managers and helpers. The single-byte tag
    /// constants at the bottom of the class are the only shared values, and both directions read
    /// them.
    /// </summary>
    public static class QuerySerialization
    {
        /// <summary>
        /// Writes repositories, object name, object type and conditions for every version. Limit,
        /// Offset and the three ordering fields are written only when version is non-zero, so the
        /// reader must be given the same version byte or it will misalign.
        /// </summary>
        public static void SerializeQuery(
            Query q,
            PlasticBinaryWriter writer,
            Byte version
        )
        {
            // A null repository list is written as count 0, so the reader gets back an empty list,
            // not null.
            int reposSize = (q.Repositories==null?0:q.Repositories.Count);

                //serialize repositories
            writer.WriteInt32(reposSize);

            if (reposSize>0)
            {
                // A null repository name is written as an empty string, so the name comes back as
                // empty, not null.
                foreach(String repName in q.Repositories)
                    writer.WriteString(repName==null?String.Empty:repName);
            }

                //serialize object name & type
            writer.WriteString(q.ObjectName==null?String.Empty:q.ObjectName);
            // Convert.ToByte on the enum throws OverflowException if its value is above 255, so
            // the one-byte field limits the object types that can be sent.
            writer.WriteByte(
                Convert.ToByte(q.ObjectType)
            );

                //serialize conditions
            SerializeGenericCondition(q.Conditions,writer);

            // for future compatibility, old clients will stop deserializing here
            if (version == 0) 
                return;

            // extended version, with advanced queries

            writer.WriteUInt32(q.Limit);
            // Limit and Offset are both unsigned 32-bit values, written in this order, and
            // DeserializeQuery reads them in the same order.
            writer.WriteUInt32(q.Offset);
            // A null order-by field name travels as an empty string, so it does not come back as
            // null.
            writer.WriteString(q.OrderByFieldName == null ? String.Empty : q.OrderByFieldName);
            // The ordering attribute type and the direction each take one byte and are cast back
            // to their enums on read.
            writer.WriteByte(Convert.ToByte(q.OrderByFieldType));
            writer.WriteByte(Convert.ToByte(q.OrderByType));
        }

        /// <summary>
        /// Mirrors SerializeQuery field by field. With version 0 the paging and ordering properties
        /// keep whatever defaults Query gives them.
        /// </summary>
        public static Query DeserializeQuery(
            PlasticBinaryReader reader,
            byte version
        )
        {
            int reposSize;
            // Repositories is always replaced by a new ArrayList, even when the count is 0.
            Query q = new Query();
            
                //deserialize repositories
            reposSize = reader.ReadInt32();
            q.Repositories = new System.Collections.ArrayList();
            // A negative count from the stream makes this loop run zero times, so no repositories
            // are read.
            for (int i=0;i<reposSize;i++)
            {
                q.Repositories.Add(reader.ReadString());
            }

                //deserialize object name & type
            q.ObjectName = reader.ReadString();
            // The byte is cast straight to the enum without a range check, so an unknown value
            // becomes an undefined enum member.
            q.ObjectType = (EnumQueryObjectType)reader.ReadByte();

                //deserialize conditions
            q.Conditions = DeserializeGenericCondition(reader);

            // for future compatibility, old clientes will stop deserializing here
            if (version == 0) 
                return q;

            // extended version, with advanced queries
            q.Limit = reader.ReadUInt32();
            // Read in the writer's order: Limit, Offset, field name, field type, order type.
            q.Offset = reader.ReadUInt32();
            q.OrderByFieldName = reader.ReadString();
            // The order-by attribute type and the direction are cast from single bytes with no
            // validation.
            q.OrderByFieldType = (EnumQueryAttributeType)reader.ReadByte();
            q.OrderByType = (OrderType) reader.ReadByte();

            // Reached only for non-zero versions; version 0 returns earlier with the conditions
            // filled in.
            return q;
        }

        /// <summary>
        /// Framing for one node of the condition tree. It writes a null flag, then a kind tag
        /// (IS_CONDITION or IS_PREDICATE), then the body. Condition bodies recurse back into this
        /// method for their children.
        /// </summary>
        static void SerializeGenericCondition(GenericCondition cond,
            PlasticBinaryWriter writer)
        {
            // A null node is just the bool true with no tag, so a missing condition costs one
            // value.
            if (cond==null)
            {//null condition
                writer.WriteBool(true);
                return;
            }

            // False means a tag and a body follow.
            writer.WriteBool(false);

            // Condition is tested first; a Condition instance always gets IS_CONDITION.
            if (cond is Condition)
            {//condition
                writer.WriteByte(IS_CONDITION);

                SerializeCondition((Condition)cond,writer);
                return;
            }

                //predicate
            writer.WriteByte(IS_PREDICATE);

            // Every non-null node that is not a Condition is cast to Predicate, so any other
            // GenericCondition subtype throws InvalidCastException here.
            SerializePredicate((Predicate)cond,writer);
        }

        /// <summary>
        /// Reads one node written by SerializeGenericCondition and returns null, a Condition or a
        /// Predicate. It recurses through DeserializeCondition for nested groups.
        /// </summary>
        static GenericCondition DeserializeGenericCondition(
            PlasticBinaryReader reader)
        {
            // The tree depth comes from the stream. This call throws
            // InsufficientExecutionStackException before the recursion can exhaust the thread
            // stack on very deep input.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            bool bIsNull = reader.ReadBoolean();

            if (bIsNull)
                return null;

            // The kind tag is read only when the null flag was false.
            byte bIsCondition = reader.ReadByte();

            // Only IS_CONDITION selects a Condition; every other tag value, including unknown
            // ones, is parsed as a predicate.
            if (bIsCondition == IS_CONDITION)
            {
                return DeserializeCondition(reader);
            }

            return DeserializePredicate(reader);
        }

        /// <summary>
        /// Layout: IsParented, IsNegated, child count, each child as a full generic node, then
        /// operator count and each operator string. Conditions and Operators must be non-null,
        /// because their Count is read directly.
        /// </summary>
        internal static void SerializeCondition(Condition cond,PlasticBinaryWriter writer)
        {
            writer.WriteBool(cond.IsParented);
            writer.WriteBool(cond.IsNegated);

            // The child count is written before the children so the reader knows how many nodes to
            // recurse into.
            writer.WriteInt32(cond.Conditions.Count);

            // Children may themselves be conditions, predicates or null; each goes through the
            // tagged framing.
            foreach(GenericCondition childCond in cond.Conditions)
            {
                SerializeGenericCondition(childCond,writer);
            }

            // Operators are stored separately from the children with their own count. For example,
            // two children joined by one operator give counts 2 and 1.
            writer.WriteInt32(cond.Operators.Count);

            foreach(string strOp in cond.Operators)
            {
                writer.WriteString(strOp);
            }
        }

        /// <summary>
        /// Rebuilds a Condition in the writer's order: two flags, the children, then the operators.
        /// Both lists are always created, even when their counts are 0.
        /// </summary>
        internal static Condition DeserializeCondition(PlasticBinaryReader reader)
        {
            Condition cond = new Condition();

            cond.IsParented = reader.ReadBoolean();
            cond.IsNegated = reader.ReadBoolean();

            // A negative count makes the loop skip, leaving an empty child list.
            int nCount = reader.ReadInt32();

            cond.Conditions = new List<GenericCondition>();

            for(int i=0; i<nCount;i++)
            {
                // Each child is read through the tagged reader, so nulls, nested conditions and
                // predicates are restored as written.
                cond.Conditions.Add(DeserializeGenericCondition(reader));
            }

            // The count variable is reused for the operator list, which follows right after the
            // last child.
            nCount = reader.ReadInt32();

            cond.Operators = new List<string>();

            for(int i=0; i<nCount;i++)
            {
                cond.Operators.Add(reader.ReadString());
            }

            return cond;
        }

        /// <summary>
        /// Layout: IsParented, IsNegated, FieldName, FieldType as one byte, Operator, then two
        /// optional values. Object2 is written even when null, which costs one flag.
        /// </summary>
        internal static void SerializePredicate(Predicate pred,PlasticBinaryWriter writer)
        {
            writer.WriteBool(pred.IsParented);
            writer.WriteBool(pred.IsNegated);

            writer.WriteString(pred.FieldName);
            writer.WriteByte(Convert.ToByte(pred.FieldType));
            writer.WriteString(pred.Operator);

            // Each value carries its own null flags, so a predicate with only Object1 set ends
            // with the single bool true for Object2.
            SerializePredicateValue(pred.Object1,writer);
            SerializePredicateValue(pred.Object2,writer);
        }

        /// <summary>
        /// Starts from a Predicate built with two null arguments, then overwrites every serialized
        /// property in the writer's order.
        /// </summary>
        internal static Predicate DeserializePredicate(PlasticBinaryReader reader)
        {
            Predicate pred = new Predicate(null,null);

            pred.IsParented = reader.ReadBoolean();
            pred.IsNegated = reader.ReadBoolean();

            pred.FieldName = reader.ReadString();
            // The field type byte is cast to the enum without a range check.
            pred.FieldType = (EnumQueryAttributeType)reader.ReadByte();
            pred.Operator = reader.ReadString();

            // Object1 and Object2 are read in the order they were written. Either may come back
            // null when its leading flag is true.
            pred.Object1 = DeserializePredicateValue(reader);
            pred.Object2 = DeserializePredicateValue(reader);
            return pred;
        }

        /// <summary>
        /// Writes a flag for the value itself, then a null flag and tagged object for QueryValue,
        /// then the same for SolvedValue. For example, QueryValue "abc" with no SolvedValue gives:
        /// false, false, IS_STRING, "abc", true.
        /// </summary>
        internal static void SerializePredicateValue(PredicateValue pValue,
            PlasticBinaryWriter writer)
        {
            // True marks a null PredicateValue; nothing else follows for it.
            writer.WriteBool(pValue==null);

            if (pValue==null)//object leave...
                return;

            // Each inner object has its own null flag, so either QueryValue or SolvedValue can be
            // absent on its own.
            writer.WriteBool(pValue.QueryValue==null);

            if (pValue.QueryValue!=null)
            {
                SerializePredicateValueObject(pValue.QueryValue,writer);
            }

            // SolvedValue is written after QueryValue, and the reader expects that order.
            writer.WriteBool(pValue.SolvedValue==null);

            if (pValue.SolvedValue!=null)
            {
                SerializePredicateValueObject(pValue.SolvedValue,writer);
            }

        }

        /// <summary>
        /// Reverses SerializePredicateValue by reading the outer null flag and then the two flagged
        /// inner objects.
        /// </summary>
        internal static PredicateValue DeserializePredicateValue(PlasticBinaryReader reader)
        {
            bool bIsNull = reader.ReadBoolean();

            if (bIsNull)
                return null;

            // The same local is reused for each of the three null flags, in stream order.
            bIsNull = reader.ReadBoolean();
            PredicateValue pValue;

            if (!bIsNull)
            {
                pValue = new PredicateValue(DeserializePredicateValueObject(reader));
            }
            else
            {
                // A null QueryValue still yields a PredicateValue instance, built with null.
                pValue = new PredicateValue(null);
            }

            // The SolvedValue flag follows whatever QueryValue consumed, so a wrong tag or length
            // earlier misaligns this read.
            bIsNull = reader.ReadBoolean();

            if (!bIsNull)
            {
                // SolvedValue is assigned only when present; otherwise it keeps whatever the
                // constructor set.
                pValue.SolvedValue = DeserializePredicateValueObject(reader);
            }

            return pValue;
        }

        /// <summary>
        /// Writes a one-byte type tag and then the value. Only string, int, long and DateTime are
        /// supported; any other type throws before anything is written for it.
        /// </summary>
        internal static void SerializePredicateValueObject(object obj,PlasticBinaryWriter writer)
        {
            if (obj is string)
            {
                writer.WriteByte(IS_STRING);
                writer.WriteString((string)obj);
                return;
            }

            // Type checks on boxed values are exact, so a short or a uint does not match int and
            // falls through to the exception.
            if (obj is int)
            {
                writer.WriteByte(IS_INT);
                writer.WriteInt32((int)obj);
                return;
            }

            if (obj is long)
            {
                writer.WriteByte(IS_LONG);
                writer.WriteInt64((long)obj);
                return;
            }

            // Only the Ticks count is sent, so DateTimeKind is lost. The reader rebuilds the value
            // with new DateTime(ticks), which has Kind Unspecified.
            if (obj is DateTime)
            {
                writer.WriteByte(IS_DATE);
                writer.WriteInt64(((DateTime)obj).Ticks);
                return;
            }

            // Reached for any unsupported type. Callers never pass null here, because the null
            // flags are checked first.
            throw new Exception(
                string.Format("Could not serialize object of type {0}",obj.GetType().ToString()));
        }

        /// <summary>
        /// Reads the type tag and the value that follows it. These tag values share numbers with
        /// the condition tags but are read at different stream positions, so they never clash.
        /// </summary>
        internal static object DeserializePredicateValueObject(PlasticBinaryReader reader)
        {
            // The tag decides how many bytes come next: a string, 4 bytes for int, or 8 bytes for
            // long and date.
            byte bType = reader.ReadByte();

            if (bType==IS_STRING)
                return reader.ReadString();

            if (bType==IS_LONG)
                return reader.ReadInt64();

            if (bType==IS_INT)
                return reader.ReadInt32();

            // Reconstructs the DateTime from ticks alone; see the Kind note on the writing side.
            if (bType==IS_DATE)
                return new DateTime(reader.ReadInt64());

            // An unknown tag yields null and reads no payload, so any bytes a newer writer
            // appended for it stay unread.
            return null;
        }

        /// <summary>
        /// Writes the result type as one byte and then the result in the format for that type. The
        /// result may be an array, an ArrayList or a List of the element type, handled by
        /// ConvertToArray. For a type with no branch here, only the type byte is written.
        /// </summary>
        public static void SerializeQueryResult(
            object result,
            PlasticBinaryWriter writer,
            EnumQueryObjectType type)
        {
            // DeserializeQueryResult reads this byte first to choose the matching reader, so it
            // must precede every payload.
            writer.WriteByte(Convert.ToByte(type));

            // Revisions, changesets and markers arrive as wrapper objects that serialize
            // themselves; a cast failure throws InvalidCastException.
            if (type == EnumQueryObjectType.Revision)
            {
                RevisionInfoArray rInfos =
                    (RevisionInfoArray)result;
                rInfos.Serialize(writer);
                return;
            }

            if (type == EnumQueryObjectType.Changeset)
            {
                ChangesetExtendedInfoArray csets =
                    (ChangesetExtendedInfoArray)result;
                csets.Serialize(writer);
                return;
            }

            if (type == EnumQueryObjectType.Marker)
            {
                MarkerExtendedInfoArray marks =
                    (MarkerExtendedInfoArray)result;
                marks.Serialize(writer);
                return;
            }

            // Branches are delegated to ObjectSerialization with the flag true, and
            // DeserializeQueryResult reads them back through DeserializeBranchInfoArray.
            if (type == EnumQueryObjectType.Branch)
            {
                ObjectSerialization.SerializeBranchInfoArray(
                    ConvertToArray<BranchInfo>(result), writer, true);
                return;
            }

            if (type == EnumQueryObjectType.AttributeEntity)
            {
                SerializeAttributeInfoArray(
                    ConvertToArray<AttributeInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.Attribute)
            {
                ObjectSerialization.SerializeAttributeRealizationInfoArray(
                    ConvertToArray<AttributeRealizationInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.LinkEntity)
            {
                ObjectSerialization.SerializeLinkInfoArray(
                    ConvertToArray<LinkInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.Link)
            {
                SerializeLinkRealizationInfoArray(
                    ConvertToArray<LinkRealizationInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.Merge) 
            {
                SerializeMergeLinkRealizationInfoArray(
                    ConvertToArray<MergeLinkRealizationInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.Shelve)
            {
                ObjectSerialization.SerializeChangesetInfoArray(
                    ConvertToArray<ChangesetInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.User)
            {
                SerializedSecurityObjectManager.SerializeSEIDArray(
                    ConvertToArray<SEID>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.RemovedRealization)
            {
                SerializeRemovedRealizationInfoArray(
                    ConvertToArray<RemovedRealizationInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.MoveRealization)
            {
                SerializeMoveRealizationInfoArray(
                    ConvertToArray<MoveRealizationInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.ReplicationLog)
            {
                SerializeReplicationLogEntryInfoArray(
                    ConvertToArray<ReplicationLogEntryInfo>(result), writer);
                return;
            }

            if (type == EnumQueryObjectType.ReplicationSource)
            {
                ObjectSerialization.SerializeReplicationSourceInfoArray(
                    ConvertToArray<ReplicationSourceInfo>(result), writer);
                return;
            }

            // The last four types have no return, but their conditions are mutually exclusive, so
            // at most one branch writes.
            if (type == EnumQueryObjectType.Review)
                SerializeReviewInfoArray(
                    ConvertToArray<ReviewInfo>(result), writer);

            if (type == EnumQueryObjectType.ReviewComment)
                SerializeReviewCommentInfoArray(
                    ConvertToArray<ReviewCommentInfo>(result), writer);

            if (type == EnumQueryObjectType.ChangeReviewComment)
                SerializeCodeReviewCommentInfoArray(
                    ConvertToArray<CodeReviewCommentInfo>(result), writer);

            if (type == EnumQueryObjectType.SecuredPath)
                SerializeExtendedSecuredPathInfoArray(
                    ConvertToArray<ExtendedSecuredPathInfo>(result), writer);
        }

        /// <summary>
        /// Normalizes the three collection shapes a result may have into a T[]. An array is
        /// returned as is, an ArrayList is copied, and a List&lt;T&gt; is copied by ToArray.
        /// </summary>
        static T[] ConvertToArray<T>(object list)
        {
            if (list is T[])
                return (T[])list;

            // ArrayList.ToArray(typeof(T)) throws InvalidCastException if any element cannot be
            // stored in a T[].
            if (list is System.Collections.ArrayList)
                return (T[])
                    ((System.Collections.ArrayList)list).ToArray(typeof(T));

            if (list is List<T>)
                return ((List<T>) list).ToArray();

            // Any other shape, including null, gives null.
            return null;
        }

        /// <summary>
        /// Calls read exactly count times, in order, and collects the results. The element readers
        /// consume the stream sequentially, so the call order is the stream order.
        /// </summary>
        static T[] ReadArray<T>(int count, Func<T> read)
        {
            // The count comes from the stream; a negative value throws ArgumentOutOfRangeException
            // before any element is read.
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            // Items may be null, such as entries whose Id sentinel marked them as null, and they
            // stay in place, so indices still match the stream.
            List<T> items = new List<T>();
            for (int i = 0; i < count; i++)
                items.Add(read());

            return items.ToArray();
        }

        /// <summary>
        /// Reads the type byte written by SerializeQueryResult and dispatches to the matching
        /// reader. It returns the wrapper for revisions, changesets and markers, an ArrayList for
        /// the other known types, and null for any other type byte.
        /// </summary>
        public static object DeserializeQueryResult(PlasticBinaryReader reader)
        {
            // The byte is cast to the enum unchecked; an unmatched value falls through every test
            // to the final null.
            EnumQueryObjectType type = (EnumQueryObjectType)reader.ReadByte();

            if (type == EnumQueryObjectType.Revision)
            {
                // The wrapper is created empty with null and then fills itself from the stream.
                RevisionInfoArray rInfoArray = new RevisionInfoArray(null);
                rInfoArray.Deserialize(reader);
                return rInfoArray;
            }

            if (type == EnumQueryObjectType.Changeset)
            {
                ChangesetExtendedInfoArray cSetInfoArray =
                    new ChangesetExtendedInfoArray(null);
                cSetInfoArray.Deserialize(reader);
                return cSetInfoArray;
            }

            if (type == EnumQueryObjectType.Marker)
            {
                MarkerExtendedInfoArray mInfoArray =
                    new MarkerExtendedInfoArray(null);
                mInfoArray.Deserialize(reader);
                return mInfoArray;
            }

            // Array results are wrapped in a new ArrayList, so the caller gets an ArrayList even
            // when an array was serialized.
            if (type == EnumQueryObjectType.Branch)
            {
                return new System.Collections.ArrayList(
                    ObjectSerialization.DeserializeBranchInfoArray(reader));
            }

            if (type == EnumQueryObjectType.AttributeEntity)
            {
                return new System.Collections.ArrayList(
                    DeserializeAttributeInfoArray(reader));
            }

            if (type == EnumQueryObjectType.Attribute)
            {
                return new System.Collections.ArrayList(
                    ObjectSerialization.DeserializeAttributeRealizationInfoArray(reader));
            }

            if (type == EnumQueryObjectType.LinkEntity)
            {
                return new System.Collections.ArrayList(
                    ObjectSerialization.DeserializeLinkInfoArray(reader));
            }

            if (type == EnumQueryObjectType.Link)
            {
                return new System.Collections.ArrayList(
                    DeserializeLinkRealizationInfoArray(reader));
            }

            if (type == EnumQueryObjectType.Merge)
            {
                return new System.Collections.ArrayList(
                    DeserializeMergeLinkRealizationInfoArray(reader));
            }

            if (type == EnumQueryObjectType.Shelve)
            {
                return new System.Collections.ArrayList(
                    ObjectSerialization.DeserializeChangesetInfoArray(reader));
            }

            if (type == EnumQueryObjectType.User)
            {
                return new System.Collections.ArrayList(
                    Codice.CM.Common.Serialization.SerializedSecurityObjectManager.DeserializeSEIDArray(reader));
            }

            if (type == EnumQueryObjectType.RemovedRealization)
            {
                return new System.Collections.ArrayList(
                    DeserializeRemovedRealizationInfoArray(reader));
            }

            if (type == EnumQueryObjectType.MoveRealization)
            {
                return new System.Collections.ArrayList(
                    DeserializeMoveRealizationInfoArray(reader));
            }

            if (type == EnumQueryObjectType.ReplicationLog)
            {
                return new System.Collections.ArrayList(
                    DeserializeReplicationLogEntryInfoArray(reader));
            }

            if (type == EnumQueryObjectType.ReplicationSource)
            {
                return new System.Collections.ArrayList(
                    ObjectSerialization.DeserializeReplicationSourceInfoArray(reader));
            }

            if (type == EnumQueryObjectType.Review)
                return new System.Collections.ArrayList(
                    DeserializeReviewInfoArray(reader));

            if (type == EnumQueryObjectType.ReviewComment)
                return new System.Collections.ArrayList(
                    DeserializeReviewCommentInfoArray(reader));

            if (type == EnumQueryObjectType.ChangeReviewComment)
                return new System.Collections.ArrayList(
                    DeserializeCodeReviewCommentInfoArray(reader));

            if (type == EnumQueryObjectType.SecuredPath)
                return new System.Collections.ArrayList(
                    DeserializeExtendedSecuredPathInfoArray(reader));

            // Returned for types with no reader, which includes every type the serializer writes
            // as a bare type byte.
            return null;
        }

        /// <summary>
        /// Shared pattern for the SEID-aware arrays: item count, each item through one
        /// SerializedObjectManager built on a fresh Hashtable, then that Hashtable through
        /// SerializationHelper. Because the table is written after all items, the reader can
        /// resolve owners only after reading every item.
        /// </summary>
        public static void SerializeAttributeInfoArray(
            AttributeInfo[] attInfos,
            PlasticBinaryWriter writer
        )
        {
            // The same Hashtable instance is given to the manager and later to
            // SerializeSEIDHashtable. That shared reference is what ties the items written here to
            // the table written after them.
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );


            // Length is read directly, so a null array throws here.
            writer.WriteInt32(attInfos.Length);

            for(int i=0;i<attInfos.Length;i++)
            {
                manager.SerializeAttributeInfo(attInfos[i],writer);
            }

            // Writing the table last is required: DeserializeAttributeInfoArray reads all items
            // before it reads the SEID array.
            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Reads the count, the items and then the SEID array. It then rewrites each non-null
        /// item's Owner through ResolveSEIDField using that array.
        /// </summary>
        public static AttributeInfo[] DeserializeAttributeInfoArray(
            PlasticBinaryReader reader
        )
        {
            // The reading manager gets no table, since the SEIDs are read separately after the
            // items.
            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true,
                    true
                );

            int iLen = reader.ReadInt32();

            // The as cast turns any non-AttributeInfo result into null, and the resolution loop
            // then skips it.
            AttributeInfo[] aInfos = ReadArray<AttributeInfo>(iLen,
                () => manager.DeserializeAttributeInfo(reader) as AttributeInfo);

            SerializationHelper sHelper = new SerializationHelper();

            // Read only now because the writer emitted the SEID table after the last item.
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            // ReadArray produced exactly iLen items, so indexing up to iLen stays in range.
            for(int i=0;i<iLen;i++)
            {
                if (aInfos[i] == null)
                    continue;

                // Replaces the Owner produced during item reading with the value ResolveSEIDField
                // returns for it from the SEID array.
                aInfos[i].Owner = sHelper.ResolveSEIDField(
                    aInfos[i].Owner,
                    seids
                );
            }
            return aInfos;
        }

        /// <summary>
        /// Same layout as the attribute array, but each item goes through
        /// SerializeLinkRealizationInfo, which also writes the source and destination objects.
        /// </summary>
        public static void SerializeLinkRealizationInfoArray(
            LinkRealizationInfo[] lnkInfos,
            PlasticBinaryWriter writer
        )
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );


            writer.WriteInt32(lnkInfos.Length);

            for(int i=0;i<lnkInfos.Length;i++)
            {
                SerializeLinkRealizationInfo(
                    manager,lnkInfos[i],writer);
            }

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Follows the item-then-SEID pattern, and additionally resolves the owners of each link's
        /// source and destination objects.
        /// </summary>
        public static LinkRealizationInfo[] DeserializeLinkRealizationInfoArray(
            PlasticBinaryReader reader
        )
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true, //client compat
                    true //serialize seid
                );

            int iLen = reader.ReadInt32();

            LinkRealizationInfo[] lnkInfos = ReadArray<LinkRealizationInfo>(iLen,
                () => DeserializeLinkRealizationInfo(manager,reader));

            SerializationHelper sHelper = new SerializationHelper();

            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for(int i=0;i<iLen;i++)
            {
                if (lnkInfos[i] == null)
                    continue;

                // Three owners per link are resolved against the same SEID array: the link, its
                // source object and its destination object.
                lnkInfos[i].Owner = sHelper.ResolveSEIDField(
                                        lnkInfos[i].Owner,
                                        seids
                                    );

                // SourceObject and DestinationObject are always created for non-null links by
                // DeserializeLinkRealizationInfo, so these dereferences have an object to use.
                lnkInfos[i].SourceObject.Owner = sHelper.ResolveSEIDField(
                    lnkInfos[i].SourceObject.Owner,
                    seids
                );

                lnkInfos[i].DestinationObject.Owner = sHelper.ResolveSEIDField(
                    lnkInfos[i].DestinationObject.Owner,
                    seids
                );
            }
            return lnkInfos;
        }

        /// <summary>
        /// Merge links follow the same count, items, SEID table layout. Their source, destination
        /// and base objects go through SecurityHandlerMessagesSerialization instead of the manager.
        /// </summary>
        public static void SerializeMergeLinkRealizationInfoArray(
            MergeLinkRealizationInfo[] mergeLinks,
            PlasticBinaryWriter writer
        )
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );

            writer.WriteInt32(mergeLinks.Length);

            for(int i=0;i<mergeLinks.Length;i++)
            {
                SerializeMergeLinkRealizationInfo(
                    manager,mergeLinks[i],writer);
            }

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Only the merge link's own Owner is resolved here; its source, destination and base
        /// objects come from a different reader and are left as read.
        /// </summary>
        public static MergeLinkRealizationInfo[] DeserializeMergeLinkRealizationInfoArray(
            PlasticBinaryReader reader
        )
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true,
                    true
                );

            int iLen = reader.ReadInt32();

            MergeLinkRealizationInfo[] mergeLinks = 
                ReadArray<MergeLinkRealizationInfo>(iLen,
                    () => DeserializeMergeLinkRealizationInfo(manager,reader));

            SerializationHelper sHelper = new SerializationHelper();

            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for(int i=0;i<iLen;i++)
            {
                if (mergeLinks[i] == null)
                    continue;

                mergeLinks[i].Owner = sHelper.ResolveSEIDField(
                                        mergeLinks[i].Owner,
                                        seids
                                    );
            }
            return mergeLinks;
        }

        /// <summary>
        /// The count is written before the manager is created; the order does not matter because
        /// the manager writes nothing on creation.
        /// </summary>
        public static void SerializeRemovedRealizationInfoArray(
            RemovedRealizationInfo[] remInfos,
            PlasticBinaryWriter writer
        )
        {
            writer.WriteInt32(remInfos.Length);

            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );

            for(int i=0;i<remInfos.Length;i++)
            {
                SerializeRemovedRealizationInfo(manager,remInfos[i],writer);
            }

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Reads the count, then the items, then the SEID array, and resolves the Owner of each
        /// entry and of its directory revision.
        /// </summary>
        public static RemovedRealizationInfo[]
            DeserializeRemovedRealizationInfoArray(
            PlasticBinaryReader reader
        )
        {
            int iLen = reader.ReadInt32();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true,
                    true
                );

            RemovedRealizationInfo[] remInfos =
                ReadArray<RemovedRealizationInfo>(iLen,
                    () => DeserializeRemovedRealizationInfo(manager,reader));

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for(int i=0;i<iLen;i++)
            {
                if (remInfos[i] == null)
                    continue;

                remInfos[i].Owner =
                    sHelper.ResolveSEIDField(remInfos[i].Owner,seids);

                // DirRev comes from DeserializeRevisionInfo and is dereferenced without a null
                // check, so each non-null entry must have one.
                remInfos[i].DirRev.Owner =
                    sHelper.ResolveSEIDField(remInfos[i].DirRev.Owner,seids);
            }

            return remInfos;
        }

        /// <summary>
        /// Same framing as the removed-realization array, with two directory revisions per item.
        /// </summary>
        public static void SerializeMoveRealizationInfoArray(
            MoveRealizationInfo[] mvInfos,
            PlasticBinaryWriter writer
        )
        {
            writer.WriteInt32(mvInfos.Length);

            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );

            for(int i=0;i<mvInfos.Length;i++)
            {
                SerializeMoveRealizationInfo(manager,mvInfos[i],writer);
            }

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Mirrors SerializeMoveRealizationInfoArray and resolves three owners per entry: the move
        /// itself and both directory revisions.
        /// </summary>
        public static MoveRealizationInfo[]
            DeserializeMoveRealizationInfoArray(
            PlasticBinaryReader reader
        )
        {
            int iLen = reader.ReadInt32();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true,
                    true
                );

            MoveRealizationInfo[] mvInfos =
                ReadArray<MoveRealizationInfo>(iLen,
                    () => DeserializeMoveRealizationInfo(manager,reader));

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for(int i=0;i<iLen;i++)
            {
                if (mvInfos[i] == null)
                    continue;

                mvInfos[i].Owner =
                    sHelper.ResolveSEIDField(mvInfos[i].Owner,seids);

                // SrcDirRev and DstDirRev are dereferenced directly, so both must be present in
                // every non-null entry.
                mvInfos[i].SrcDirRev.Owner =
                    sHelper.ResolveSEIDField(mvInfos[i].SrcDirRev.Owner,seids);

                mvInfos[i].DstDirRev.Owner =
                    sHelper.ResolveSEIDField(mvInfos[i].DstDirRev.Owner,seids);
            }

            return mvInfos;
        }

        /// <summary>
        /// Log entries write their owner as a short index obtained from the manager. The manager's
        /// table is then written after the entries, like the other SEID-aware arrays.
        /// </summary>
        public static void SerializeReplicationLogEntryInfoArray(
            ReplicationLogEntryInfo[] logInfos,
            PlasticBinaryWriter writer
        )
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    seids,
                    true,
                    true
                );

            writer.WriteInt32(logInfos.Length);

            for(int i=0;i<logInfos.Length;i++)
            {
                SerializeReplicationLogEntryInfo(
                    manager,logInfos[i],writer);
            }

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(
                seids,
                writer
            );
        }

        /// <summary>
        /// Owner indices read per entry are resolved against the SEID array read after the entries.
        /// </summary>
        public static ReplicationLogEntryInfo[]
            DeserializeReplicationLogEntryInfoArray(
            PlasticBinaryReader reader
        )
        {
            int iLen = reader.ReadInt32();

            SerializedObjectManager manager =
                new SerializedObjectManager(
                    null,
                    true, //client compat
                    true //serialize seid
                );

            ReplicationLogEntryInfo[] logInfos =
                ReadArray<ReplicationLogEntryInfo>(iLen,
                    () => DeserializeReplicationLogEntryInfo(manager,reader));

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for(int i=0;i<iLen;i++)
            {
                // Entries without an owner are skipped: DeserializeReplicationLogEntryInfo leaves
                // Owner null when the index was -1 or when no index was read.
                if (logInfos[i] == null || logInfos[i].Owner == null)
                    continue;

                    logInfos[i].Owner =
                        sHelper.ResolveSEIDField(logInfos[i].Owner,seids);
            }

            return logInfos;
        }

        /// <summary>
        /// Review arrays use the manager's own SerializeReviewInfo per item, followed by the shared
        /// SEID table.
        /// </summary>
        public static void SerializeReviewInfoArray(
            ReviewInfo[] rvwInfos, PlasticBinaryWriter writer)
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(seids, true, true);

            writer.WriteInt32(rvwInfos.Length);
            for (int i = 0; i < rvwInfos.Length; i++)
                manager.SerializeReviewInfo(rvwInfos[i], writer);

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(seids, writer);
        }

        /// <summary>
        /// Two SEID fields per review are resolved: Owner and Assignee.
        /// </summary>
        public static ReviewInfo[] DeserializeReviewInfoArray(
            PlasticBinaryReader reader)
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(null, true, true);

            int iLen = reader.ReadInt32();

            ReviewInfo[] rInfos = ReadArray<ReviewInfo>(iLen,
                () => manager.DeserializeReviewInfo(reader) as ReviewInfo);

            SerializationHelper sHelper = new SerializationHelper();

            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for (int i = 0; i < iLen; i++)
            {
                if (rInfos[i] == null)
                    continue;

                rInfos[i].Owner = sHelper.ResolveSEIDField(
                                        rInfos[i].Owner, seids);

                // Assignee is resolved against the same SEID array as Owner, so both must have
                // been collected into the one table on the writing side.
                rInfos[i].Assignee = sHelper.ResolveSEIDField(
                                        rInfos[i].Assignee, seids);
            }

            return rInfos;
        }

        /// <summary>
        /// Same pattern for plain review comments, delegated per item to the manager.
        /// </summary>
        public static void SerializeReviewCommentInfoArray(
            ReviewCommentInfo[] commentsInfo, PlasticBinaryWriter writer)
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(seids, true, true);

            writer.WriteInt32(commentsInfo.Length);
            for (int i = 0; i < commentsInfo.Length; i++)
                manager.SerializeReviewCommentInfo(commentsInfo[i], writer);

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(seids, writer);
        }

        /// <summary>
        /// Reads the comment items, then the SEID array, and resolves only each comment's Owner.
        /// </summary>
        public static ReviewCommentInfo[] DeserializeReviewCommentInfoArray(
            PlasticBinaryReader reader)
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(null, true, true);

            int iLen = reader.ReadInt32();

            ReviewCommentInfo[] commentsInfo = ReadArray<ReviewCommentInfo>(iLen,
                () => manager.DeserializeReviewCommentInfo(reader)
                    as ReviewCommentInfo);

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for (int i = 0; i < iLen; i++)
            {
                if (commentsInfo[i] == null)
                    continue;

                commentsInfo[i].Owner = sHelper.ResolveSEIDField(
                    commentsInfo[i].Owner, seids);
            }
            return commentsInfo;
        }

        /// <summary>
        /// Code review comments use the manager's SerializeCodeReviewCommentInfo per item, with the
        /// SEID table last.
        /// </summary>
        public static void SerializeCodeReviewCommentInfoArray(
            CodeReviewCommentInfo[] commentsInfo, PlasticBinaryWriter writer)
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(seids, true, true);

            writer.WriteInt32(commentsInfo.Length);
            for (int i = 0; i < commentsInfo.Length; i++)
                manager.SerializeCodeReviewCommentInfo(commentsInfo[i], writer);

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(seids, writer);
        }

        /// <summary>
        /// Mirrors the writer; entries that fail the as cast come back null and are skipped when
        /// owners are resolved.
        /// </summary>
        public static CodeReviewCommentInfo[] DeserializeCodeReviewCommentInfoArray(
            PlasticBinaryReader reader)
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(null, true, true);

            int iLen = reader.ReadInt32();

            CodeReviewCommentInfo[] commentsInfo = ReadArray<CodeReviewCommentInfo>(iLen,
                () => manager.DeserializeCodeReviewCommentInfo(reader)
                    as CodeReviewCommentInfo);

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for (int i = 0; i < iLen; i++)
            {
                if (commentsInfo[i] == null)
                    continue;

                commentsInfo[i].Owner = sHelper.ResolveSEIDField(
                    commentsInfo[i].Owner, seids);
            }

            return commentsInfo;
        }

        /// <summary>
        /// Secured paths go through SerializeExtendedSecuredPathInfo, which writes the base
        /// secured-path data and then the branch names.
        /// </summary>
        public static void SerializeExtendedSecuredPathInfoArray(
            ExtendedSecuredPathInfo[] pathInfos, PlasticBinaryWriter writer)
        {
            Hashtable seids = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(seids, true, true);

            writer.WriteInt32(pathInfos.Length);
            for (int i = 0; i < pathInfos.Length; i++)
                SerializeExtendedSecuredPathInfo(manager, pathInfos[i], writer);

            SerializationHelper sHelper = new SerializationHelper();
            sHelper.SerializeSEIDHashtable(seids, writer);
        }

        /// <summary>
        /// Reads the extended secured paths, then the SEID array, and resolves each path's Owner.
        /// </summary>
        public static ExtendedSecuredPathInfo[] DeserializeExtendedSecuredPathInfoArray(
            PlasticBinaryReader reader)
        {
            SerializedObjectManager manager =
                new SerializedObjectManager(null, true, true);

            int iLen = reader.ReadInt32();

            ExtendedSecuredPathInfo[] pathInfos = ReadArray<ExtendedSecuredPathInfo>(iLen,
                () => DeserializeExtendedSecuredPathInfo(manager, reader));

            SerializationHelper sHelper = new SerializationHelper();
            SEID[] seids = sHelper.DeserializeSEIDArray(reader);

            for (int i = 0; i < iLen; i++)
            {
                if (pathInfos[i] == null)
                    continue;

                pathInfos[i].Owner = sHelper.ResolveSEIDField(pathInfos[i].Owner, seids);
            }

            return pathInfos;
        }

        /// <summary>
        /// Writes the base object fields through the manager first, then IdLink, LinkName and the
        /// two endpoint objects. For a null link only the manager's output for null is written.
        /// </summary>
        static void SerializeLinkRealizationInfo(
            SerializedObjectManager manager,
            LinkRealizationInfo lnkInfo,
            PlasticBinaryWriter writer
        )
        {
            // Called even for null, so the reader always has base fields to read and can detect
            // the null sentinel from them.
            manager.SerializeRepObjectInfo(lnkInfo,writer);

            if (lnkInfo == null)
                return;

            writer.WriteInt64(lnkInfo.IdLink);

            // Null and empty names both travel as an empty string, so a null name comes back
            // empty.
            if(String.IsNullOrEmpty(lnkInfo.LinkName))
                writer.WriteString(String.Empty);
            else
            writer.WriteString(lnkInfo.LinkName);

            // Source is written before destination, and the reader allocates and fills them in
            // that order.
            manager.SerializeRepObjectInfo(lnkInfo.SourceObject,writer);
            manager.SerializeRepObjectInfo(lnkInfo.DestinationObject,writer);
        }

        /// <summary>
        /// Reads base fields into a new instance and returns null if they carry the -5 sentinel.
        /// Otherwise it reads IdLink, LinkName and the two endpoint objects.
        /// </summary>
        static LinkRealizationInfo DeserializeLinkRealizationInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader
        )
        {
            LinkRealizationInfo lnkInfo =
                new LinkRealizationInfo();

            manager.DeserializeRepObjectInfo(lnkInfo,reader);

            // Id -5 is the sentinel this file uses for a null entry, the same value
            // SerializeReplicationLogEntryInfo writes for null. When it appears, nothing more is
            // read for the item.
            if (lnkInfo.Id == -5)
            {
                return null;
            }

            lnkInfo.IdLink = reader.ReadInt64();
            lnkInfo.LinkName = reader.ReadString();

            // Both endpoint objects are newly created before being filled, so the array reader can
            // dereference them when resolving owners.
            lnkInfo.SourceObject = new RepObjectInfo();
            lnkInfo.DestinationObject = new RepObjectInfo();

            lnkInfo.SourceObject = new RepObjectInfo();

            manager.DeserializeRepObjectInfo(lnkInfo.SourceObject,reader);

            lnkInfo.DestinationObject = new RepObjectInfo();

            manager.DeserializeRepObjectInfo(lnkInfo.DestinationObject,reader);

            return lnkInfo;
        }

        /// <summary>
        /// Writes base fields, IdLink, LinkName, the source and destination objects, then an
        /// optional base object guarded by a null flag.
        /// </summary>
        static void SerializeMergeLinkRealizationInfo(
            SerializedObjectManager manager,
            MergeLinkRealizationInfo mergeLink,
            PlasticBinaryWriter writer
        )
        {
            manager.SerializeRepObjectInfo(mergeLink,writer);

            if (mergeLink == null)
                return;

            writer.WriteInt64(mergeLink.IdLink);

            // LinkName is written as is, unlike link realizations, which replace a null or empty
            // name with an empty string first.
            writer.WriteString(mergeLink.LinkName);

            SecurityHandlerMessagesSerialization.SerializeObjectInfo(mergeLink.SourceObject,writer);
            SecurityHandlerMessagesSerialization.SerializeObjectInfo(mergeLink.DestinationObject,writer);

            // True means no base object follows, and the reader returns right after reading this
            // flag.
            writer.WriteBool(mergeLink.BaseObject == null);

            if (mergeLink.BaseObject == null)
                return;

            SecurityHandlerMessagesSerialization.SerializeObjectInfo(mergeLink.BaseObject,writer);
        }

        /// <summary>
        /// Reverses SerializeMergeLinkRealizationInfo, with the same -5 null sentinel check on the
        /// base fields.
        /// </summary>
        static MergeLinkRealizationInfo DeserializeMergeLinkRealizationInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader
        )
        {
            MergeLinkRealizationInfo mergeLink =
                new MergeLinkRealizationInfo();

            manager.DeserializeRepObjectInfo(mergeLink,reader);

            if (mergeLink.Id == -5)
            {
                return null;
            }

            mergeLink.IdLink = reader.ReadInt64();
            mergeLink.LinkName = reader.ReadString();

            // The as casts leave an endpoint null if DeserializeObjectInfo returns something other
            // than a RepObjectInfo.
            mergeLink.SourceObject = SecurityHandlerMessagesSerialization.DeserializeObjectInfo(reader) as RepObjectInfo;
            mergeLink.DestinationObject = SecurityHandlerMessagesSerialization.DeserializeObjectInfo(reader) as RepObjectInfo;

            // A true flag means the writer had no base object, so BaseObject keeps its default.
            if (reader.ReadBoolean())
                return mergeLink;

            mergeLink.BaseObject = SecurityHandlerMessagesSerialization.DeserializeObjectInfo(reader) as RepObjectInfo;

            return mergeLink;
        }

        /// <summary>
        /// Layout after the base fields: ItemId, the directory revision through the manager, then
        /// CmPath. A null entry stops after the manager's base output.
        /// </summary>
        static void SerializeRemovedRealizationInfo(
            SerializedObjectManager manager,
            RemovedRealizationInfo remInfo,
            PlasticBinaryWriter writer
         )
        {
            manager.SerializeRepObjectInfo(remInfo,writer);
            if (remInfo == null)
                return;

            writer.WriteInt64(remInfo.ItemId);
            manager.SerializeRevisionInfo(remInfo.DirRev,writer);
            writer.WriteString(remInfo.CmPath);
        }

        /// <summary>
        /// Returns null on the -5 sentinel; otherwise reads ItemId, DirRev and CmPath in the
        /// writer's order.
        /// </summary>
        static RemovedRealizationInfo DeserializeRemovedRealizationInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader
        )
        {
            RemovedRealizationInfo remInfo =
                new RemovedRealizationInfo();

            manager.DeserializeRepObjectInfo(remInfo,reader);

            if (remInfo.Id == -5)
            {
                return null;
            }

            remInfo.ItemId = reader.ReadInt64();
            remInfo.DirRev =
                manager.DeserializeRevisionInfo(reader);

            remInfo.CmPath = reader.ReadString();

            return remInfo;
        }

        /// <summary>
        /// Like the removed realization, but with a source revision and path followed by a
        /// destination revision and path.
        /// </summary>
        static void SerializeMoveRealizationInfo(
            SerializedObjectManager manager,
            MoveRealizationInfo mvInfo,
            PlasticBinaryWriter writer
         )
        {
            manager.SerializeRepObjectInfo(mvInfo,writer);
            if (mvInfo == null)
                return;

            // The order is ItemId, SrcDirRev, SrcCmPath, DstDirRev, DstCmPath, and the reader
            // depends on it exactly.
            writer.WriteInt64(mvInfo.ItemId);
            manager.SerializeRevisionInfo(mvInfo.SrcDirRev,writer);
            writer.WriteString(mvInfo.SrcCmPath);
            manager.SerializeRevisionInfo(mvInfo.DstDirRev,writer);
            writer.WriteString(mvInfo.DstCmPath);
        }

        /// <summary>
        /// Returns null on the -5 sentinel; otherwise reads the five move fields in the writer's
        /// order.
        /// </summary>
        static MoveRealizationInfo DeserializeMoveRealizationInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader
        )
        {
            MoveRealizationInfo mvInfo =
                new MoveRealizationInfo();

            manager.DeserializeRepObjectInfo(mvInfo,reader);

            if (mvInfo.Id == -5)
            {
                return null;
            }

            mvInfo.ItemId = reader.ReadInt64();
            mvInfo.SrcDirRev =
                manager.DeserializeRevisionInfo(reader);

            mvInfo.SrcCmPath = reader.ReadString();


            mvInfo.DstDirRev =
                manager.DeserializeRevisionInfo(reader);

            mvInfo.DstCmPath = reader.ReadString();

            return mvInfo;
        }

        /// <summary>
        /// Log entries do not use SerializeRepObjectInfo. They write their own Id first, and -5
        /// stands for a null entry, after which nothing else is written.
        /// </summary>
        static void SerializeReplicationLogEntryInfo(
            SerializedObjectManager manager,
            ReplicationLogEntryInfo logInfo,
            PlasticBinaryWriter writer
        )
        {
            if (logInfo == null)
            {
                writer.WriteInt64(-5);
                return;
            }
            // The Id leads so the reader can recognise the null sentinel before reading anything
            // else.
            writer.WriteInt64(logInfo.Id);

            ObjectSerialization.SerializeReplicationSourceInfo(
                logInfo.Source,writer);

            writer.WriteBool(logInfo.bPackage);


            // The owner is written as the manager's short index rather than a full SEID; the SEID
            // table written after all entries turns it back into an identity.
            short logOwner = manager.GetSeidIndex(logInfo.Owner);
            writer.WriteInt16(logOwner);

            // The timestamp is sent as ticks only, so the reader's new DateTime has Kind
            // Unspecified.
            writer.WriteInt64(logInfo.UtcTimeStamp.Ticks);
        }

        /// <summary>
        /// Reads the Id, returns null on -5, then reads source, package flag, the optional owner
        /// index and the timestamp.
        /// </summary>
        static ReplicationLogEntryInfo DeserializeReplicationLogEntryInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader
        )
        {
            long lId = reader.ReadInt64();

            if (lId == -5)
                return null;

            ReplicationLogEntryInfo logInfo = new ReplicationLogEntryInfo();

            logInfo.Id = lId;

            logInfo.Source =
                ObjectSerialization.DeserializeReplicationSourceInfo(reader);

            logInfo.bPackage = reader.ReadBoolean();

            // The owner index is read only when the manager reports it, while the writer always
            // writes one. The managers in this file are all built with the same arguments on both
            // sides.
            if (manager.HasToSerializeSeid()) 
            {
                short LogOwnerIndex = reader.ReadInt16();
                // An index of -1 leaves Owner null. Any other index is stored as the string form
                // of the number, for example index 3 as "3", and the array method later passes it
                // to ResolveSEIDField.
                if (LogOwnerIndex != -1)
                    logInfo.Owner = new SEID(LogOwnerIndex.ToString(), false);
            }

            // Ticks come last, after the optional owner index.
            logInfo.UtcTimeStamp = new DateTime(reader.ReadInt64());
            return logInfo;
        }

        /// <summary>
        /// Writes the base secured-path data through SecurityHandlerMessagesSerialization, then the
        /// branch-name count and each name. BrNames must be non-null for a non-null entry.
        /// </summary>
        static void SerializeExtendedSecuredPathInfo(
          SerializedObjectManager manager,
          ExtendedSecuredPathInfo pathInfo,
          PlasticBinaryWriter writer)
        {
            SecurityHandlerMessagesSerialization.SerializeSecuredPathInfo(manager, pathInfo, writer);

            if (pathInfo == null)
                return;

            // The count precedes the names so the reader can use ReadArray for them.
            writer.WriteInt32(pathInfo.BrNames.Length);

            for (int i = 0; i < pathInfo.BrNames.Length; ++i)
                writer.WriteString(pathInfo.BrNames[i]);
        }

        /// <summary>
        /// Reads a base SecuredPathInfo and copies it into a new ExtendedSecuredPathInfo, then
        /// appends the branch names read from the stream.
        /// </summary>
        static ExtendedSecuredPathInfo DeserializeExtendedSecuredPathInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader)
        {
            SecuredPathInfo pathInfo =
                SecurityHandlerMessagesSerialization.DeserializeSecuredPathInfo(manager, reader);

            // A null base entry means the writer wrote no branch names either, so nothing more is
            // read.
            if (pathInfo == null)
                return null;

            ExtendedSecuredPathInfo extendedPathInfo = new ExtendedSecuredPathInfo();
            // CopyRepObject moves the shared object fields; Path, Tag and BrIds are assigned
            // separately below.
            SerializedObjectManager.CopyRepObject(pathInfo, extendedPathInfo);
            extendedPathInfo.Path = pathInfo.Path;
            extendedPathInfo.Tag = pathInfo.Tag;
            extendedPathInfo.BrIds = pathInfo.BrIds;

            // A negative length makes ReadArray throw ArgumentOutOfRangeException.
            int brNamesLength = reader.ReadInt32();
            extendedPathInfo.BrNames = ReadArray<string>(brNamesLength,
                () => reader.ReadString());

            return extendedPathInfo;
        }

        /// <summary>
        /// Kind tags for the condition tree, written after the non-null flag by
        /// SerializeGenericCondition.
        /// </summary>
        static readonly byte IS_CONDITION = 1;
        static readonly byte IS_PREDICATE = 2;

        /// <summary>
        /// Type tags for predicate value objects. Their numbers overlap the condition tags but are
        /// read at different points in the stream.
        /// </summary>
        static readonly byte IS_INT = 0;
        static readonly byte IS_LONG = 1;
        static readonly byte IS_STRING = 2;
        static readonly byte IS_DATE = 3;
    }
}
