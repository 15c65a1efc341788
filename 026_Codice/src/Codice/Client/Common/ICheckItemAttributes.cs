/*
 * Filesystem queries on paths: directory, symlink and binary checks, the directory separator, path
 * combining and file name. It also gives an item's protection as an int, from a path or from an
 * FsNode.
 */
namespace Codice.Client.Common
{
    public interface ICheckItemAttributes
    {
        bool IsDirectory(string path);
        char GetDirectorySeparator();
        int GetItemFSProtection(string path, bool bIsDir);
        int GetItemFSProtection(FsNode node);
        string PathCombine(string path1, string path2);
        string GetFileName(string path);
        bool IsBinary(string path, bool bUseFileTypePredictor);
        bool IsSymlink(string path);
    }
}
