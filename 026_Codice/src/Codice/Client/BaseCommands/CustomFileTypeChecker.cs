/*
 * Decides between text and binary in layers. A rule from the file types file wins, then the
 * well-known types apply, and the content is read only when both say Unknown. The one-argument
 * overload uses the predictor setting fixed at construction. The other overloads take that setting
 * per call, or read a separate content path instead of the file itself.
 */
using System.IO;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells text from binary files with the rules of one given file types file ("rule:txt" or
    /// "rule:bin" lines) and the well known extensions; a file no rule knows is looked at when
    /// the content predictor is allowed, else taken as binary.
    /// </summary>
    public class CustomFileTypeChecker : IFileTypeChecker
    {
        public CustomFileTypeChecker(string fileTypesFile, bool bUseFileTypePredictor)
        {
            mbUseFileTypePredictor = bUseFileTypePredictor;
            mPathValueMatcher = new PathValueMatcher(new PathValueColonLineParser());

            // A missing file is not an error: the matcher stays empty and only the well-known
            // types apply.
            if (File.Exists(fileTypesFile))
                mPathValueMatcher.LoadPatternsFile(fileTypesFile);
        }

        public bool IsBinary(string fullPath)
        {
            return IsBinary(fullPath, mbUseFileTypePredictor);
        }

        public bool IsBinary(string fullPath, bool bUseFileTypePredictor)
        {
            string name = Path.GetFileName(fullPath);
            return IsBinary(fullPath, name, Path.GetExtension(name), bUseFileTypePredictor);
        }

        public bool IsBinary(
            string fullPath, string fileName, string ext, bool bUseFileTypePredictor)
        {
            FileType type = GetMatchedType(fullPath, fileName, ext);

            if (type != FileType.Unknown)
                return type == FileType.Binary;

            // Without the predictor, or when the file is gone, an unknown file counts as binary.
            // For example, a deleted file with an unknown extension returns true.
            if (!bUseFileTypePredictor || !File.Exists(fullPath))
                return true;

            return FileTypePredictor.IsBinary(fullPath);
        }

        public bool IsBinary(string fullPath, string fileName, string ext, string contentPath)
        {
            FileType type = GetMatchedType(fullPath, fileName, ext);

            if (type != FileType.Unknown)
                return type == FileType.Binary;

            // An empty content path leaves nothing to read, so the unknown file is taken as
            // binary.
            if (string.IsNullOrEmpty(contentPath))
                return true;

            return FileTypePredictor.IsBinary(contentPath);
        }

        public FileType GetMatchedType(string fullPath, string fileName, string ext)
        {
            string matchedValue = mPathValueMatcher.MatchedValue(fullPath, fileName, ext);

            if (matchedValue != PathValueMatcher.NOT_MATCHED_VALUE)
                return FileTypeParser.Parse(matchedValue);

            return WellKnownFileTypes.GetFileType(fileName, ext);
        }

        readonly bool mbUseFileTypePredictor;
        readonly PathValueMatcher mPathValueMatcher;
    }
}
