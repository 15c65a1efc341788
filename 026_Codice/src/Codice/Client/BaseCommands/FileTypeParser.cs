/*
 * Maps a configured file type value to a FileType, ignoring surrounding whitespace and letter
 * case. A value matching neither name pair becomes Unknown rather than an error.
 */
using System;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The file type a filetypes.conf value names: "txt"/"text" or "bin"/"binary".
    /// </summary>
    internal static class FileTypeParser
    {
        internal static FileType Parse(string value)
        {
            // Trimming first means " Binary " still yields FileType.Binary; a null value throws
            // here.
            string type = value.Trim();

            if (IsAny(type, "txt", "text"))
                return FileType.Text;

            if (IsAny(type, "bin", "binary"))
                return FileType.Binary;

            return FileType.Unknown;
        }

        static bool IsAny(string value, string name1, string name2)
        {
            // Ordinal comparison ignoring case avoids culture-specific casing rules, so "TXT" and
            // "Text" both match.
            return string.Equals(value, name1, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, name2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
