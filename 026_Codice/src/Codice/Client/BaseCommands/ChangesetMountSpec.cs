using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A changeset spec with the path of the mount it belongs to, when that mount is not the
    /// workspace root (an xlink), e.g. "cs:5@rep@server (mount:'/lib')".
    /// </summary>
    internal static class ChangesetMountSpec
    {
        internal static string AppendMountSpec(string changesetSpec, MountPointWithPath mount)
        {
            if (mount == null || mount.IsWorkspaceRoot)
                return changesetSpec;

            return string.Format("{0} (mount:'{1}')", changesetSpec, mount.MountPath);
        }
    }
}
