/*
 * Guesses whether a file is binary. It first checks the file name and extension with
 * WellKnownFileTypes. When that result is neither Text nor Binary, it asks FileTypePredictor to
 * inspect the content. The name and extension are cut out by hand, so paths containing invalid
 * characters still get an answer.
 */
using System;
using System.IO;

namespace Codice.Client.BaseCommands.Import
{
    internal static class PredictFileIsBinary
    {
        internal static bool CheckFromExtension(string fullPath)
        {
            // Anything not known as Text counts as binary, including unknown types.
            return WellKnownFileTypes.GetFileType(GetName(fullPath), GetExtension(fullPath)) != FileType.Text;
        }

        internal static bool CheckWithPrediction(string fullPath, string contentPath)
        {
            FileType type = WellKnownFileTypes.GetFileType(GetName(fullPath), GetExtension(fullPath));

            if (type == FileType.Text)
                return false;
            else if (type == FileType.Binary)
                return true;
            else if (string.IsNullOrEmpty(contentPath))
                return true;

            // Reached only for an unknown type with a content path. When there is no content path,
            // an unknown type is treated as binary.
            return FileTypePredictor.IsBinary(contentPath);
        }

        static string GetName(string path)
        {
            // Paths containing invalid characters skip Path.GetFileName and are split by hand
            // instead.
            if (PathHasInvalidChars(path))
                return GetNameFromInvalidPath(path);

            return Path.GetFileName(path);
        }

        static bool PathHasInvalidChars(string path)
        {
            foreach (char c in Path.GetInvalidPathChars())
            {
                if (path.Contains(c.ToString()))
                    return true;
            }
            return false;
        }

        static string GetNameFromInvalidPath(string path)
        {
            int separatorPos = GetLastSeparatorPosition(path);

            if (separatorPos == INVALID_SEPARATOR_POS)
                return path;

            // The substring starts at the separator itself, so the separator stays at the front.
            // With a backslash separator, "dir\a|b" gives "\a|b".
            return path.Substring(separatorPos);
        }

        static int GetLastSeparatorPosition(string path)
        {
            // Tries the main separator first, then the alternate one, then the volume separator.
            // The result is -1 when none of them occurs.
            int separatorPos = path.LastIndexOf(Path.DirectorySeparatorChar);

            if (separatorPos != INVALID_SEPARATOR_POS)
                return separatorPos;

            separatorPos = path.LastIndexOf(Path.AltDirectorySeparatorChar);

            if (separatorPos != INVALID_SEPARATOR_POS)
                return separatorPos;

            return path.LastIndexOf(Path.VolumeSeparatorChar);
        }

        static string GetExtension(string path)
        {
            // Searches the whole path and keeps the dot: "C:\src\main.cs" gives ".cs". A path with
            // no dot gives an empty string.
            int extensionStart = path.LastIndexOf(".");

            if (extensionStart == INVALID_SEPARATOR_POS)
                return string.Empty;

            return path.Substring(extensionStart);
        }

        /// <summary>
        /// This is LastIndexOf's not-found result, used both for the separator searches and for the
        /// dot.
        /// </summary>
        const int INVALID_SEPARATOR_POS = -1;
    }
}
