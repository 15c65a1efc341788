/*
 * Pairs a difference with the mount point it belongs to; both are public mutable fields that the
 * constructor sets.
 */
using Codice.Client.Commands;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffWithMount
    {
        public Difference Difference;
        public MountPointWithPath Mount;

        public DiffWithMount(
            MountPointWithPath mount,
            Difference diff)
        {
            Mount = mount;
            Difference = diff;
        }
    }
}
