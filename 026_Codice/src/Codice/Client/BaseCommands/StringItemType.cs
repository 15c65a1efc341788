/*
 * Maps revision types to localized display strings and back. GetItemType picks one of five static
 * strings and sends every enum value other than binary, directory, text and symlink to UNKNOWN.
 * GetItemTypeEnum inverts this by formatting each enum value in turn and comparing the texts, so
 * it only recognizes strings that GetItemType produced under the same localization.
 */
using Codice.CM.Common;


namespace Codice.Client.BaseCommands
{
    public class StringItemType
    {
        public static string GetItemType(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.enBinaryFile:
                    return BIN_FILE;

                case EnumRevisionType.enDirectory:
                    return DIRECTORY;

                case EnumRevisionType.enTextFile:
                    return TXT_FILE;

                case EnumRevisionType.enSymLink:
                    return SYMLINK;

                default:
                    return UNKNOWN;
            }
        }

        /// <summary>
        /// When several values share a text, as they do for UNKNOWN, the first matching value in
        /// Enum.GetValues order wins. The comparison is case-sensitive, and a null or unmatched
        /// text ends in CmException.
        /// </summary>
        internal static EnumRevisionType GetItemTypeEnum(string type)
        {
            foreach (int iType in System.Enum.GetValues(typeof(EnumRevisionType)))
            {
                EnumRevisionType rType = (EnumRevisionType)iType;

                string sItemType = GetItemType(rType);

                if (sItemType.Equals(type))
                    return rType;
            }

            throw new CmException("INVALID_REVISION_TYPE", new object[] { type });
        }

        public static string BIN_FILE = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgBinaryFile);
        public static string DIRECTORY = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgDirectory);
        public static string TXT_FILE = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgTextFile);
        public static string SYMLINK = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgLinkFile);
        public static string UNKNOWN = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MsgUnknown);
    }
}
