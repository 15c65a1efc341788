/*
 * Reads and writes a list of transformer rules in binary form. The list starts with an Int32
 * count. Each rule is written as its mount id, an item id tagged as either a GUID or a long, a
 * transformation byte, the path, and a destination for Move rules only. ReadRules must take fields
 * in exactly the order WriteRules writes them. When bFailWithRules is set, an empty list is still
 * accepted, but any rules cause an exception.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer.DataStore
{
    public static class TransformedRulesDataStore
    {
        public static List<ExtendedTransformerRule> ReadRules(
            PlasticBinaryReader reader, bool bFailWithRules)
        {
            int rulesCount = reader.ReadInt32();

            // An empty list is returned even when bFailWithRules is set, so callers rejecting
            // rules still accept files without them.
            if (rulesCount == 0)
                return new List<ExtendedTransformerRule>();

            // When this throws, the count has already been consumed from the reader.
            if (bFailWithRules)
                throw new NotSupportedException(
                    "The transformer rules version is not compatible");

            List<ExtendedTransformerRule> rules = new List<ExtendedTransformerRule>(
                rulesCount);

            for (int it = 0; it < rulesCount; it++)
            {
                MountPointId mountId = MountPointIdSerializer.Deserialize(reader);
                object itemId = DeserializeItemId(reader);
                TransformerRule rule = ReadRule(reader);

                rules.Add(new ExtendedTransformerRule(
                    mountId, itemId, rule));
            }

            return rules;
        }

        public static void WriteRules(
            PlasticBinaryWriter writer,
            IList<ExtendedTransformerRule> rules)
        {
            // Null and empty lists are both written as a count of 0, so a null list reads back as
            // an empty one.
            if (rules == null || rules.Count == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(rules.Count);

            foreach (ExtendedTransformerRule rule in rules)
            {
                MountPointIdSerializer.Serialize(rule.MountId, writer);
                SerializeItemId(writer, rule.ItemId);
                // The transformation is stored as one byte; ReadRule casts it back to the same
                // enum.
                writer.WriteByte((byte)rule.Rule.Transformation);
                writer.WriteString(rule.Rule.Path);

                // Only Move rules carry a destination, and ReadRule reads one only for Move.
                if (rule.Rule.Transformation == Transformations.Move)
                    writer.WriteString(((TransformerMoveRule)rule.Rule).Destination);
            }
        }

        static TransformerRule ReadRule(PlasticBinaryReader reader)
        {
            Transformations trImpl = (Transformations)reader.ReadByte();
            string path = reader.ReadString();

            switch (trImpl)
            {
                case Transformations.Delete:
                    return new TransformerDeleteRule(path);

                case Transformations.MakeRoot:
                    return new TransformerMakeRootRule(path);

                case Transformations.Move:
                    string destination = reader.ReadString();
                    return new TransformerMoveRule(path, destination);

                // An unknown transformation byte throws, with the reader already past its path
                // string.
                default:
                    throw new NotImplementedException(
                        string.Format(
                            "The transformation {0} cannot be deserialized",
                            trImpl));
            }
        }


        /// <summary>
        /// Writes a bool flag followed by either a GUID or an Int64. The (long) cast unboxes, so an
        /// item id that is neither a Guid nor a boxed long throws InvalidCastException.
        /// </summary>
        static void SerializeItemId(
           PlasticBinaryWriter writer,
           object itemId)
        {
            bool isGuid = itemId is Guid;

            writer.WriteBool(isGuid);

            if (isGuid)
            {
                SerializedObjectManager.SerializeGUID((Guid)itemId, writer);
                return;
            }

            writer.WriteInt64((long)itemId);
        }


        /// <summary>
        /// Mirrors SerializeItemId: the flag decides whether a GUID or an Int64 follows.
        /// </summary>
        static object DeserializeItemId(PlasticBinaryReader reader)
        {
            bool isGuid = reader.ReadBoolean();

            if (isGuid)
                return SerializedObjectManager.DeserializeGUID(reader);

            return reader.ReadInt64();
        }
    }
}
