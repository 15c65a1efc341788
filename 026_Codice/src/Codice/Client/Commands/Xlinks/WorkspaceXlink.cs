/*
 * Describes an xlink in a workspace: its path, relative path and mount point id on top of
 * ClientXlink's data.
 */
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Xlinks
{
    public class WorkspaceXlink : ClientXlink
    {
        public string Path;
        public string RelativePath;
        public MountPointId MountId;

        /// <summary>
        /// Copies Path into the destination, then runs the base class copy.
        /// </summary>
        public void Copy(WorkspaceXlink dstXlink)
        {
            dstXlink.Path = Path;
            base.Copy(dstXlink);
        }

        /// <summary>
        /// Stays -1 until assigned.
        /// </summary>
        public long ParentItemId = -1;
    }
}
