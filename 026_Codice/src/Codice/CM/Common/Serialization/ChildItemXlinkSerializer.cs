/*
 * Writes an Xlink to a PlasticBinaryWriter and reads it back from a PlasticBinaryReader in a fixed
 * order: GUID, writable flag, expansion rules, root, name, changeset GUID, repository spec, then
 * the two relative flags. A null xlink is written as an empty GUID, and reading that GUID yields
 * null. The reader also accepts streams where the writable byte comes before the GUID, and streams
 * where the expansion-rule field is absent. It tells these layouts apart by the byte values it
 * reads and by whether the next string starts with '/'.
 */
using Codice.CM.Common.Tree;
using Codice.LogWrapper;

using System;
using System.Collections.Generic;

namespace Codice.CM.Common.Serialization
{
    public class ChildItemXlinkSerializer
    {
        /// <summary>
        /// These are the only byte values a boolean may take; any other byte in that position must
        /// belong to a GUID.
        /// </summary>
        const byte FALSE_BYTE_VALUE = 0;
        const byte TRUE_BYTE_VALUE = 1;

        public static void SerializeXlink(Xlink xlink, PlasticBinaryWriter writer)
        {
            // A null xlink becomes the 16 bytes of GUID_FOR_NULL_OBJECT and nothing more, which
            // DeserializeXlinkBasicInfo recognises and turns back into null.
            if (xlink == null)
            {
                writer.WriteBytes(GUID_FOR_NULL_OBJECT.ToByteArray());
                return;
            }

            SerializedObjectManager.SerializeGUID(xlink.GUID, writer);
            writer.WriteBool(xlink.Writable);
            // The rules go before Root so the reader can tell a rule count from a root path by its
            // first character.
            SerializeExpansionRules(xlink.ExpansionRules, writer);
            writer.WriteString(xlink.Root);
            writer.WriteString(xlink.Name);

            writer.WriteBytes(xlink.ChangesetGuid.ToByteArray());

            SerializedObjectManager.SerializeRepSpec(xlink.RepSpec, writer);
            writer.WriteBool(xlink.RelativeRepository);
            writer.WriteBool(xlink.RelativeServer);
        }

        public static Xlink DeserializeXlink(PlasticBinaryReader reader)
        {
            // Reads the GUID and writable flag and resolves their order; null means the empty GUID
            // was read and nothing follows it.
            Xlink xlink = DeserializeXlinkBasicInfo(reader);

            if (xlink == null)
                return null;

            // This string is either a rule count written by SerializeExpansionRules or, in streams
            // without rules, the root itself. For example, "-1" parses as a count,
            // DeserializeExpansionRules returns null for it, and the root is read next; "/src" is
            // taken directly as the root.
            string rootOrNumRules = reader.ReadString();

            short numRules;
            if (!IsNumExpansionRules(rootOrNumRules, out numRules))
            {
                xlink.Root = rootOrNumRules;
            }
            else
            {
                xlink.ExpansionRules = DeserializeExpansionRules(numRules, reader);
                xlink.Root = reader.ReadString();
            }

            xlink.Name = reader.ReadString();

            xlink.ChangesetGuid = new Guid(reader.ReadBytes(16));

            xlink.RepSpec = SerializedObjectManager.DeserializeRepSpec(reader);

            xlink.RelativeRepository = reader.ReadBoolean();

            xlink.RelativeServer = reader.ReadBoolean();
            return xlink;
        }

        static void SerializeExpansionRules(
            IList<ExpansionRule> expansionRules, PlasticBinaryWriter writer)
        {
            // "-1" marks null and "0" marks an empty list, so null and empty come back from a
            // round trip as different values.
            if (expansionRules == null)
            {
                writer.WriteString("-1");
                return;
            }

            writer.WriteString(expansionRules.Count.ToString());

            // Each rule takes 16 bytes for Branch, 16 for TargetBranch and one boolean, the same
            // sequence DeserializeExpansionRules reads.
            foreach (ExpansionRule rule in expansionRules)
            {
                writer.WriteBytes(rule.Branch.ToByteArray());
                writer.WriteBytes(rule.TargetBranch.ToByteArray());
                writer.WriteBool(rule.bIsUserDefined);
            }
        }

        static bool IsNumExpansionRules(string field, out short numExpansionRules)
        {
            // A leading '/' means a root path, so no parse is attempted.
            if (field[0] == '/')
            {
                numExpansionRules = -1;
                return false;
            }

            // Any value that fits a short counts as a rule count, including negative values such
            // as -1.
            if (Int16.TryParse(field, out numExpansionRules))
                return true;

            // The string is neither a path nor a number. It is still used as the root, and a
            // warning is logged.
            mLog.WarnFormat("The field '{0}' is not a valid root (cm path) but it's not a number so it will be used as root.", field);
            numExpansionRules = -1;
            return false;
        }

        static IList<ExpansionRule> DeserializeExpansionRules(short numExpansionRules, PlasticBinaryReader reader)
        {
            // A negative count, such as the "-1" written for null rules, yields null rather than
            // an empty list.
            if (numExpansionRules < 0)
                return null;

            IList<ExpansionRule> expansionRules = new List<ExpansionRule>(numExpansionRules);

            for (int i = 0; i < numExpansionRules; i++)
            {
                ExpansionRule rule = new ExpansionRule();
                rule.Branch = new Guid(reader.ReadBytes(16));
                rule.TargetBranch = new Guid(reader.ReadBytes(16));
                rule.bIsUserDefined = reader.ReadBoolean();

                expansionRules.Add(rule);
            }

            return expansionRules;
        }

        static Xlink DeserializeXlinkBasicInfo(PlasticBinaryReader reader)
        {
            // The first 16 bytes are either a whole GUID or a boolean followed by 15 GUID bytes.
            // One more byte is read to decide which.
            byte[] guidBytes = reader.ReadBytes(16);
            Guid guid = new Guid(guidBytes);

            if (guid == GUID_FOR_NULL_OBJECT)
                return null;
            
            byte nextByteRead = reader.ReadByte();
            Xlink basicInfo = new Xlink();

            // The first GUID byte is not 0 or 1 but the following byte is, so the GUID came first
            // and is followed by the writable flag.
            if (!IsBooleanByte(guidBytes[0]) && IsBooleanByte(nextByteRead))
            {
                basicInfo.GUID = guid;
                basicInfo.Writable = nextByteRead == TRUE_BYTE_VALUE;
                return basicInfo;
            }
            
            // The first byte is 0 or 1 and the following byte is not, so the flag came first and
            // the GUID is bytes 1 to 15 plus the extra byte. For example, 01, then 15 bytes, then
            // 7F gives Writable true and a GUID ending in 7F.
            if (IsBooleanByte(guidBytes[0]) && !IsBooleanByte(nextByteRead))
            {
                List<byte> guidCorrected = new List<byte>(16);
                
                for (int i = 1; i < guidBytes.Length; i++)
                {
                    guidCorrected.Add(guidBytes[i]);
                }
                guidCorrected.Add(nextByteRead);

                basicInfo.GUID = new Guid(guidCorrected.ToArray());
                basicInfo.Writable = guidBytes[0] == TRUE_BYTE_VALUE;
                return basicInfo;
            }
            
            // Here either both readings or neither fit. The GUID-first reading is chosen and a
            // warning is logged.
            basicInfo.GUID = guid;
            basicInfo.Writable = nextByteRead == TRUE_BYTE_VALUE;
            mLog.WarnFormat(
                "Ambiguous xlink format, used the new format (GUID+Boolean). Xlink: {0} Writable: {1}",
                basicInfo.GUID, basicInfo.Writable);
            return basicInfo;
        }

        static bool IsBooleanByte(byte byteValue)
        {
            return TRUE_BYTE_VALUE == byteValue || FALSE_BYTE_VALUE == byteValue;
        }

        static readonly Guid GUID_FOR_NULL_OBJECT = Guid.Empty;
        static readonly ILog mLog = LogManager.GetLogger("TreeNodeReader");
    }
}
