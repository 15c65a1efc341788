/*
 * Declares whether a file is binary, in four overloads. They add the name and extension split out,
 * a predictor switch or a separate content path. It also declares GetMatchedType, which returns a
 * FileType.
 */
namespace Codice.Client.BaseCommands
{
    public interface IFileTypeChecker
    {
        bool IsBinary(string fullPath);
        bool IsBinary(string fullPath, bool bUseFileTypePredictor);
        bool IsBinary(string fullPath, string fileName, string ext, bool bUseFileTypePredictor);
        bool IsBinary(string fullPath, string fileName, string ext, string contentPath);
        FileType GetMatchedType(string fullPath, string fileName, string ext);
    }
}
