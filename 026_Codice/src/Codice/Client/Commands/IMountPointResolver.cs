using Codice.CM.Common;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Resolves repository and mount information from client paths.
    /// </summary>
    public interface IMountPointResolver
    {
        /// <summary>
        /// Gets The MountPointWithPath object for the given path
        /// It could be due to a PathSpec, or to a ObjectSpec,
        /// or simply to a workspace-defined mount point
        /// </summary>
        /// <param name="cmpath">The path to resolve the MountPoint from</param>
        /// <returns>The MountPointWithPath corresponding to the path</returns>
        MountPointWithPath GetMountPointFromPath(string cmpath);

        /// <summary>
        /// Gets a RepositoryInfo for the given path.
        /// It could be due to a PathSpec, or to a ObjectSpec,
        /// or to a workspace-defined mount point
        /// </summary>
        /// <param name="cmpath">The path to resolve the info from</param>
        /// <returns>The RepositoryInfo corresponding to the path</returns>
        RepositoryInfo GetRepositoryInfoFromPath(string cmpath);

        /// <summary>
        /// Gets the Repository Specification (RepositorySpec) for the given path
        /// If the path was an ObjectSpec, this method is equivalent to GetRepositoryInfoFromPath( path ).Spec
        /// If we have a pure PathSpec, the method will look-up the repository containing that PathSpec and create the RepositorySpec from that
        /// </summary>
        /// <param name="cmpath">The path to resolve the RepositorySpec from</param>
        /// <returns>The RepositorySpec found</returns>
        RepositorySpec GetRepositorySpecFromPath(string cmpath);

    }
}
