/*
 * Builds the diff viewer's message by adding a note about changed file permissions to the message
 * it already has. The note is produced only when both sides of an entry exist, their FsProtection
 * values differ and the entry is not moved-and-changed. Each side is then rendered as a Unix
 * permission string and put into a localized text.
 */
using Codice.CM.Common;
using Codice.CM.Client.Differences.Graphic;

namespace PlasticGui.Diff
{
    public static class PlasticDiffMessageBuilder
    {
        internal static string AppendFsProtectionMessage(
            DiffViewerData diffData,
            DiffViewEntry entryData,
            bool bIsMovedChanged)
        {
            string fsProtectionMessage = GetFsProtectionMessage(entryData, bIsMovedChanged);

            // With no existing message the note is returned on its own, possibly null; with no
            // note the message is returned unchanged; with both they are joined by one space.
            if (string.IsNullOrEmpty(diffData.Message))
                return fsProtectionMessage;

            if (string.IsNullOrEmpty(fsProtectionMessage))
                return diffData.Message;

            return string.Format("{0} {1}",
                diffData.Message, fsProtectionMessage);
        }

        static string GetFsProtectionMessage(
            DiffViewEntry entryData, bool bIsMovedChanged)
        {
            if (!HasFsDifferences(entryData, bIsMovedChanged))
                return null;

            string leftPermissions =
                Codice.CM.Client.Differences.FSProtectionConverter.
                GetUnixPermissionsString(
                    entryData.Left.FsProtection);

            string rightPermissions =
                Codice.CM.Client.Differences.FSProtectionConverter.
                GetUnixPermissionsString(
                    entryData.Right.FsProtection);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.FsProtectionChanged,
                leftPermissions, rightPermissions);
        }

        static bool HasFsDifferences(
            DiffViewEntry entryData, bool bIsMovedChanged)
        {
            // Moved-and-changed entries never get a permissions note, whatever their protections
            // are.
            if (bIsMovedChanged)
                return false;

            if (entryData == null)
                return false;

            if (entryData.Left == null || entryData.Right == null)
                return false;

            // A null entry or a missing side already returned false above, so this comparison
            // always has both sides.
            return entryData.Left.FsProtection != entryData.Right.FsProtection;
        }
    }
}
