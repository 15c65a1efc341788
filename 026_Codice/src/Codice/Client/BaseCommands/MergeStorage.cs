/*
 * Reads and writes a merge result and a list of solved conflicts to files through
 * SerializeWithClientWritableXlinks. A null or empty file path turns every operation into a no-op:
 * reads return null or an empty list, and saves return without writing.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class MergeStorage
    {
        /// <summary>
        /// The constructor is private, so the class is used only through its static members.
        /// </summary>
        private MergeStorage()
        {
        }

        internal static MergeResult ReadMergeResult(string mergeResultFile)
        {
            // A missing file reads the same as no path at all, giving a null result.
            if (!IsValidFile(mergeResultFile) ||
                !BaseServices.FileExists(mergeResultFile))
            {
                return null;
            }

            return SerializeWithClientWritableXlinks.Deserialize.ForMergeResult(mergeResultFile);
        }

        internal static void SaveMergeResult(
            string mergeResultFile, MergeResult result)
        {
            if (result == null)
                return;

            if (!IsValidFile(mergeResultFile))
                return;

            SerializeWithClientWritableXlinks.Serialize.ForMergeResult(mergeResultFile, result);
        }

        internal static IList ReadSolvedConflicts(string solvedConflictsFile)
        {
            if (!IsValidFile(solvedConflictsFile) ||
                !BaseServices.FileExists(solvedConflictsFile))
            {
                // Callers get an empty list here rather than null.
                return new ArrayList();
            }

            return SerializeWithClientWritableXlinks.Deserialize.ForSolvedConflicts(solvedConflictsFile);
        }

        internal static void SaveSolvedConflicts(
            string solvedConflictsFile, IList solvedConflicts)
        {
            if (solvedConflicts == null)
                return;

            if (!IsValidFile(solvedConflictsFile))
                return;

            // An empty list leaves a zero-byte file, replacing any earlier one, instead of going
            // through the serializer.
            if (solvedConflicts.Count == 0)
            {
                if (BaseServices.FileExists(solvedConflictsFile))
                    BaseServices.DeleteFile(solvedConflictsFile);

                BaseServices.WriteFile(solvedConflictsFile, new byte[0] { });
                return;
            }

            SerializeWithClientWritableXlinks.Serialize.ForSolvedConflicts(solvedConflictsFile, solvedConflicts);
        }

        static bool IsValidFile(string filePath)
        {
            return filePath != null && filePath != string.Empty;
        }
    }
}
