/*
 * Writes text to disk, overwriting any existing file after clearing its read-only attribute. One
 * SaveAs writes a string as is. The others rebuild the file from line ranges into that string,
 * optionally leaving some lines out. Both fall back to EncodingManager.DefaultEncoding when no
 * encoding is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.Common;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class SaveFileOperations
    {
        /// <summary>
        /// Clears the read-only attribute so the StreamWriter can overwrite the file. A file that
        /// does not exist yet is left alone, because there is no attribute to clear.
        /// </summary>
        public static void SetWritable(string file)
        {
            if (!File.Exists(file) || !IsReadOnly(file))
                return;

            File.SetAttributes(file, FileAttributes.Normal);
        }

        public static void SaveAs(
            string fileName, string fileContent, Encoding encoding)
        {
            SetWritable(fileName);

            Encoding encodingToSave = encoding != null ?
                encoding : EncodingManager.DefaultEncoding;

            using (StreamWriter writer =
                new StreamWriter(fileName, false, encodingToSave))
            {
                writer.Write(fileContent);
            }
        }

        public static void SaveAs(
            string fileName,
            string fileContent,
            Encoding encoding,
            List<LineRange> ranges)
        {
            SaveAs(fileName, fileContent, encoding, ranges, new List<int>());
        }

        /// <summary>
        /// Ranges must index into fileContent, as those from LineRangeFinder.GetLineRanges do, and
        /// removedLines holds zero-based range indices. For "a\nb\nc" the ranges are (0,1,2),
        /// (2,3,4), (4,5,5), and removing index 1 writes "a\nc".
        /// </summary>
        public static void SaveAs(
            string fileName,
            string fileContent, 
            Encoding encoding,
            List<LineRange> ranges,
            List<int> removedLines)
        {
            SetWritable(fileName);

            Encoding encodingToSave = encoding != null ?
                encoding : EncodingManager.DefaultEncoding;

            using (StreamWriter writer =
                new StreamWriter(fileName, false, encodingToSave))
            {
                for (int i = 0; i < ranges.Count; i++)
                {
                    // List.Contains scans removedLines once for every range, so the cost grows
                    // with both counts.
                    if (removedLines.Contains(i))
                        continue;

                    WriteRange(writer, fileContent, ranges[i]);
                }
            }
        }

        /// <summary>
        /// Copies characters from StartOffset up to, but not including,
        /// EndOffsetIncludingLineTerminator, so each line keeps its own terminator.
        /// </summary>
        static void WriteRange(
            StreamWriter writer, string content, LineRange range)
        {
            for (int i = range.StartOffset;
                i < range.EndOffsetIncludingLineTerminator; i++)
                writer.Write(content[i]);
        }

        /// <summary>
        /// Tests only the ReadOnly bit of the attribute mask.
        /// </summary>
        static bool IsReadOnly(string itemFullPath)
        {
            bool bIsReadOnly =
                (File.GetAttributes(itemFullPath) & FileAttributes.ReadOnly)
                    == FileAttributes.ReadOnly;

            return bIsReadOnly;
        }
    }
}
