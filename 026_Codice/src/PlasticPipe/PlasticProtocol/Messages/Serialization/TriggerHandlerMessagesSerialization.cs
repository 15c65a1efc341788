/*
 * Writes and reads trigger definitions singly or as arrays, with a flag that translates the
 * trigger type between two numbering schemes. A single trigger carries its owner SEID inline. An
 * array instead writes a 16-bit index per owner into a SEID table that follows all entries, and
 * reading resolves each owner against that table after every trigger is read. A leading id of -5
 * stands for a null trigger in both forms.
 */
using System;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    public static class TriggerHandlerMessagesSerialization
    {
        /// <summary>
        /// For a null trigger this id is the whole record, so no real trigger id may equal it.
        /// </summary>
        const long NULL_OBJECT_ID = -5;

        public static TriggerInfo DeserializeTriggerInfo(PlasticBinaryReader reader, bool bConvertTriggerTypeFromFive)
        {
            long nId = reader.ReadInt64();

            if (nId == NULL_OBJECT_ID)
                return null;

            TriggerInfo trInfo = new TriggerInfo();
            trInfo.Id = nId;
            trInfo.Name = reader.ReadString();
            trInfo.Position = reader.ReadInt32();

            int typeValue = reader.ReadInt32();
            // When converting, an incoming value of 2 throws, which aborts the read.
            if (bConvertTriggerTypeFromFive)
                trInfo.Type = TriggerTypeConverter.ConvertFrom5_0_To_5_4(typeValue);
            else
                trInfo.Type = (EnumTriggerType)typeValue;

            trInfo.EventType = (EnumTriggerEventType)reader.ReadInt32();
            trInfo.Path = reader.ReadString();
            trInfo.Filter = reader.ReadString();

            trInfo.Owner = SerializedSecurityObjectManager.DeserializeSEID(reader);

            return trInfo;
        }

        public static void SerializeTriggerInfo(
            TriggerInfo trInfo, PlasticBinaryWriter writer, bool bConvertTriggerTypeToFive)
        {
            if (trInfo == null)
            {
                writer.WriteInt64(NULL_OBJECT_ID);
                return;
            }

            writer.WriteInt64(trInfo.Id);

            // Null strings are replaced by empty ones on the passed object itself, so the caller's
            // TriggerInfo is changed as a side effect.
            if (trInfo.Name == null)
                trInfo.Name = string.Empty;
            writer.WriteString(trInfo.Name);

            writer.WriteInt32(trInfo.Position);

            if (bConvertTriggerTypeToFive)
                writer.WriteInt32(TriggerTypeConverter.ConvertFrom5_4_To_5_0(trInfo.Type));
            else
                writer.WriteInt32((int)trInfo.Type);

            writer.WriteInt32((int)trInfo.EventType);

            if (trInfo.Path == null)
                trInfo.Path = string.Empty;
            writer.WriteString(trInfo.Path);

            if (trInfo.Filter == null)
                trInfo.Filter = string.Empty;
            writer.WriteString(trInfo.Filter);

            SerializedSecurityObjectManager.SerializeSEID(trInfo.Owner, writer);
        }

        internal static class TriggerTypeConverter
        {
            internal static EnumTriggerType ConvertFrom5_0_To_5_4(int triggerType_5_0)
            {
                // Values below 2 map unchanged, 2 throws, and higher values shift down by one. For
                // example, 3 becomes 2 and 5 becomes 4.
                if (triggerType_5_0 < 2)
                    return (EnumTriggerType)triggerType_5_0;

                if (triggerType_5_0 == 2)
                {
                    throw new Exception("Checkout trigger doesn't exist in Plastic >= 5.4");
                }

                return (EnumTriggerType)(triggerType_5_0 - 1);
            }

            /// <summary>
            /// Mirrors ConvertFrom5_0_To_5_4: add and checkin keep their values, and every other
            /// type moves up by one. For example, a type with value 2 is written as 3.
            /// </summary>
            internal static int ConvertFrom5_4_To_5_0(EnumTriggerType type)
            {
                switch (type)
                {
                    case EnumTriggerType.add:
                    case EnumTriggerType.checkin:
                        return (int)type;
                    default:
                        return (int)type + 1;
                }
            }
        }

        public static void SerializeTriggerInfoArray(
            TriggerInfo[] trInfos,
            PlasticBinaryWriter writer,
            bool bConvertTriggerTypeToFive)
        {
            // A null or empty array writes only a zero count and no SEID table; the reader returns
            // an empty array on a zero count without reading further.
            if (trInfos == null || trInfos.Length == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(trInfos.Length);

            Hashtable SEIDList = new Hashtable();

            foreach (TriggerInfo trInfo in trInfos)
            {
                if (trInfo == null)
                {
                    writer.WriteInt64(NULL_OBJECT_ID);
                    continue;
                }

                writer.WriteInt64(trInfo.Id);
                writer.WriteString(trInfo.Name);
                writer.WriteInt32(trInfo.Position);

                if (bConvertTriggerTypeToFive)
                    writer.WriteInt32(TriggerTypeConverter.ConvertFrom5_4_To_5_0(trInfo.Type));
                else
                    writer.WriteInt32((int)trInfo.Type);

                writer.WriteInt32((int)trInfo.EventType);
                writer.WriteString(trInfo.Path);
                writer.WriteString(trInfo.Filter);

                // The owner is sent as a 16-bit index obtained from GetObjectIdFromCache against
                // SEIDList. That table is written once, after all entries.
                writer.WriteInt16(
                    SerializationHelper.GetObjectIdFromCache(trInfo.Owner, SEIDList));
            }

            SerializationHelper helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(SEIDList, writer);
        }

        public static TriggerInfo[] DeserializeTriggerInfoArray(
            PlasticBinaryReader reader,
            bool bConvertTriggerTypeFromFive)
        {
            int nElems = reader.ReadInt32();
            if (nElems == 0)
                return new TriggerInfo[0];

            SerializedObjectManager manager = new SerializedObjectManager(
                new System.Collections.Hashtable(), true, true);

            TriggerInfo[] trInfos = new TriggerInfo[nElems];

            for (int i = 0; i < nElems; i++)
            {
                long nId = reader.ReadInt64();

                if (nId == NULL_OBJECT_ID)
                {
                    trInfos[i] = null;
                    continue;
                }

                TriggerInfo trInfo = new TriggerInfo();
                trInfo.Id = nId;
                trInfo.Name = reader.ReadString();
                trInfo.Position = reader.ReadInt32();

                int typeValue = reader.ReadInt32();
                if (bConvertTriggerTypeFromFive)
                    trInfo.Type = TriggerTypeConverter.ConvertFrom5_0_To_5_4(typeValue);
                else
                    trInfo.Type = (EnumTriggerType)typeValue;

                trInfo.EventType = (EnumTriggerEventType)reader.ReadInt32();
                trInfo.Path = reader.ReadString();
                trInfo.Filter = reader.ReadString();

                // The 16-bit index is held in a temporary SEID built from its text until the
                // trailing table has been read.
                trInfo.Owner = new SEID(reader.ReadInt16().ToString(), false);

                trInfos[i] = trInfo;
            }

            SerializationHelper helper = new SerializationHelper();
            SEID[] ownerKeys = helper.DeserializeSEIDArray(reader);

            // Null slots stay null; only real triggers get their owner replaced by the entry from
            // ownerKeys.
            foreach (TriggerInfo trInfo in trInfos)
            {
                if (trInfo == null)
                    continue;

                trInfo.Owner =
                    helper.ResolveSEIDField(trInfo.Owner, ownerKeys);
            }

            return trInfos;
        }
    }
}
