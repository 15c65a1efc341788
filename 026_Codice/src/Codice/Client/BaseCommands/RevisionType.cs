/*
 * Decides whether a file revision is treated as text or binary by asking a file type checker about
 * its path, file name and extension.
 */
using System.IO;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal static class RevisionType
    {
        /// <summary>
        /// Returns the revision type: text or binary.
        /// </summary>
        internal static EnumRevisionType GetType(
            string path,
            EnumRevisionType revType,
            FileTypeChecker fileTypeChecker)
        {
            // Directories and symlinks keep their type, and the checker is never consulted for
            // them.
            if (revType == EnumRevisionType.enDirectory ||
                revType == EnumRevisionType.enSymLink)
                return revType;

            if (fileTypeChecker == null)
                return revType;

            // For example, "docs/readme.txt" gives name "readme.txt" and extension ".txt".
            string name = Path.GetFileName(path);
            string extension = Path.GetExtension(path);

            FileType matchFileType = fileTypeChecker.GetMatchedType(
                path, name, extension);

            // Any checker result other than Binary or Text falls through and keeps the incoming
            // revision type.
            switch (matchFileType)
            {
                case FileType.Binary:
                    return EnumRevisionType.enBinaryFile;
                case FileType.Text:
                    return EnumRevisionType.enTextFile;
            }

            return revType;
        }
    }
}
