/*
 * Turns integer file protections into one of three mode strings and answers simple permission
 * questions. A symlink always wins. Otherwise any of bits 64, 8 or 1 marks the file executable:
 * 33133 has bit 64 set, so it maps to "100755".
 */
namespace Codice.Client.BaseCommands.Import
{
    internal class FSProtectionConverter
    {
        internal static string GetOctalStringFromDecimalValue(int fsprot, bool bIsSymlink)
        {
            if (bIsSymlink)
                return "120000";

            if (IsExecutable(fsprot))
                return "100755";

            return "100644";
        }

        internal static bool IsExecutable(int fsprot)
        {
            // -1 means the protection is unknown, and it counts as not executable.
            if (fsprot == -1)
                return false;

            return ((IsSet(fsprot, 64) || IsSet(fsprot, 8) || IsSet(fsprot, 1)));
        }

        internal static bool IsGroupWritable(int fsprot)
        {
            return fsprot == FSProtection.NON_EXECUTABLE_GROUP_WRITABLE_FILE;
        }

        internal static bool IsLink(int fsprot)
        {
            return fsprot == FSProtection.LINK;
        }

        static bool IsSet(int val, int valToCheck)
        {
            return (val & valToCheck) == valToCheck;
        }
    }
}
