using System.IO;
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    /// <summary>
    /// What the merge tool was asked to do: the contributors (Base, Left as source, Right as
    /// destination), where the result goes, and how it may run without the user.
    /// </summary>
    public class MergeToolInfo
    {
        public MergeFileInfo Base;
        public MergeFileInfo Left;
        public MergeFileInfo Right;

        public string ResultFile;
        public Encoding ResultEncoding;
        public string MergeInfoOutput;

        public ComparisonMethodTypes ComparisonMethod;
        public MergeResolutionType MergeResolutionType;

        public bool Automatic;
        public bool SilentMode;
        public bool IsTextModeOnlyDiff;
        public bool DeleteLeftFile;
        public bool DeleteRightFile;

        /// <summary>
        /// The extension of the destination file, or of the source when the destination has none.
        /// </summary>
        public string GetFileExtension()
        {
            string extension = GetExtension(Right);

            if (string.IsNullOrEmpty(extension))
                extension = GetExtension(Left);

            return extension;
        }

        static string GetExtension(MergeFileInfo fileInfo)
        {
            if (fileInfo == null || string.IsNullOrEmpty(fileInfo.FileName))
                return string.Empty;

            return Path.GetExtension(fileInfo.FileName);
        }
    }
}
