/*
 * Path resolver for a nested mount point. Each path is turned into a full repository path through
 * the mount before the base resolver looks it up with the item id.
 */
using Codice.CM.Common.Merge;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeMountedPathResolver : MergePathResolver
    {
        public MergeMountedPathResolver(
            MergePathResolver.IPathFinder finder, MountPointWithPath mount)
            : base(finder)
        {
            mMount = mount;
        }

        protected override string GetValidPath(string path, object itemId)
        {
            return base.GetValidPath(GetMountCmPath(path), itemId);
        }

        string GetMountCmPath(string path)
        {
            return mMount.GetFullCmPath(path);
        }

        MountPointWithPath mMount;
    }
}
