using System.IO;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Works out, for two paths a shell reports for one move (the path before and the path after,
    /// in either order), which one is the controlled source and where the item ends: the
    /// controlled path is the source; a destination that is an existing directory receives the
    /// item under the source's name. The move is a rename when the item stays in the same
    /// directory. Neither path controlled leaves the source and destination as the two paths in
    /// their given order.
    /// </summary>
    public class MoveRenameDetector : IMoveRenameDetector
    {
        public MoveRenameDetector(
            IsControlledDelegate isControlledDelegate,
            DirectoryExistsDelegate directoryExistDelegate)
        {
            mIsControlled = isControlledDelegate;
            mDirectoryExists = directoryExistDelegate;
        }

        void IMoveRenameDetector.CalculateSourceAndDestinationRealPath(
            IBaseCommands cmd,
            string file1,
            string file2,
            ref string source,
            ref string destination,
            ref bool IsRenameOperation)
        {
            source = file1;
            destination = file2;

            if (!mIsControlled(file1) && mIsControlled(file2))
            {
                source = file2;
                destination = file1;
            }

            if (mDirectoryExists(destination))
                destination = Path.Combine(destination, Path.GetFileName(source));

            IsRenameOperation = PathsAreEqual(
                cmd.GetParentPath(source), cmd.GetParentPath(destination));
        }

        static bool PathsAreEqual(string path1, string path2)
        {
            if (path1 == null || path2 == null)
                return path1 == path2;

            return string.Equals(
                path1.TrimEnd(Path.DirectorySeparatorChar),
                path2.TrimEnd(Path.DirectorySeparatorChar),
                System.StringComparison.Ordinal);
        }

        readonly IsControlledDelegate mIsControlled;
        readonly DirectoryExistsDelegate mDirectoryExists;
    }
}
