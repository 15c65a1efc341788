namespace Codice.Client.Common
{
  //interface for assigning SolveSymlinks to classes
  public interface ISolveSymlinks
  {
        bool IsSymlink(string path);
        /// <summary>
        /// This contract defines no result for paths that are not symlinks; check IsSymlink first.
        /// </summary>
        string GetSymlinkTarget(string path);
    }
}
