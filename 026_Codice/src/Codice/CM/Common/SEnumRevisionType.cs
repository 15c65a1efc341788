/*
 * Converts EnumRevisionType values to and from their member names, cached once in static fields.
 * Get and GetString cover the same four members; anything else hits CmAssert.AssertTrue(false) and
 * then a fallback value.
 */
namespace Codice.CM.Common
{
    public class SEnumRevisionType
    {
        private static readonly string senDirectory = EnumRevisionType.enDirectory.ToString();
        private static readonly string senTextFile = EnumRevisionType.enTextFile.ToString();
        private static readonly string senBinaryFile = EnumRevisionType.enBinaryFile.ToString();
        private static readonly string senSymLink = EnumRevisionType.enSymLink.ToString();

        public static EnumRevisionType Get(string type)
        {
            // Exact, case-sensitive comparison: "enTextFile" matches, "entextfile" does not.
            if (type == senDirectory)
                return EnumRevisionType.enDirectory;
            else if (type == senTextFile)
                return EnumRevisionType.enTextFile;
            else if (type == senBinaryFile)
                return EnumRevisionType.enBinaryFile;
            else if (type == senSymLink)
                return EnumRevisionType.enSymLink;
            else
                CmAssert.AssertTrue(false);

            // Reached only for unknown strings, after the assertion, giving enDirectory if that
            // call returns.
            return EnumRevisionType.enDirectory;
        }

        public static string GetString(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.enDirectory:
                    return senDirectory;
                case EnumRevisionType.enBinaryFile:
                    return senBinaryFile;
                case EnumRevisionType.enTextFile:
                    return senTextFile;
                case EnumRevisionType.enSymLink:
                    return senSymLink;
                default:
                    // Unknown values give an empty string once the assertion returns.
                    CmAssert.AssertTrue(false);
                    return "";
            }
        }
    }
}
