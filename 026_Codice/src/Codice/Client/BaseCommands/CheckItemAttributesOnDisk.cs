/*
 * Answers attribute questions about items straight from the local file system. Each method hands
 * off to BaseServices, Platform, System.IO or the file type checker, and the class keeps no state
 * between calls. Paths are combined and split with the running platform's separator.
 */
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells the attributes of items to add as the disk has them: kind, protection, symlink and
    /// whether a file is binary.
    /// </summary>
    public class CheckItemAttributesOnDisk : ICheckItemAttributes
    {
        public CheckItemAttributesOnDisk(IFsReader fsReader, IFileTypeChecker fileTypeChecker)
        {
            mFsReader = fsReader;
            mFileTypeChecker = fileTypeChecker;
        }

        public bool IsOnDisk(string path)
        {
            return BaseServices.IsOnDisk(path);
        }

        /// <summary>
        /// Directory.Exists returns false both for a missing path and for a file, so a nonexistent
        /// item counts as not a directory.
        /// </summary>
        public bool IsDirectory(string path)
        {
            return Directory.Exists(path);
        }

        public char GetDirectorySeparator()
        {
            return Path.DirectorySeparatorChar;
        }

        public int GetItemFSProtection(string path, bool bIsDir)
        {
            return BaseServices.GetItemFSProtection(path, bIsDir);
        }

        public int GetItemFSProtection(FsNode node)
        {
            return BaseServices.GetItemFSProtection(node);
        }

        public string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// The flag is passed through unchanged, so the checker decides whether unknown files are
        /// inspected.
        /// </summary>
        public bool IsBinary(string path, bool bUseFileTypePredictor)
        {
            return mFileTypeChecker.IsBinary(path, bUseFileTypePredictor);
        }

        public bool IsSymlink(string path)
        {
            return Platform.IsSymlink(path);
        }

        readonly IFsReader mFsReader;
        readonly IFileTypeChecker mFileTypeChecker;
    }
}
