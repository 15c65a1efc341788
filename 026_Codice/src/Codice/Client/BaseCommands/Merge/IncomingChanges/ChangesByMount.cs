/*
 * Splits a tree of workspace changes into one tree per mount by following xlinks. Build wraps the
 * root with its mount, then WalkChildren changes the tree in place. Each xlinked child is swapped
 * in its parent for a plain xlink node. When that xlink is found in the workspace list and has
 * changes below it, the original child becomes the root of a nested ChangesByMount, added to
 * Children and walked under that mount. Along the way, checked-out nodes with a protection value
 * get CheckinData carrying it.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    public class ChangesByMount
    {
        public readonly MountPointWithPath Mount;
        public readonly TreeChangedNode ChangedTree;
        /// <summary>
        /// Holds only the nested mounts found directly under this one; deeper xlinks hang from
        /// their own entries.
        /// </summary>
        public readonly List<ChangesByMount> Children = new List<ChangesByMount>();

        ChangesByMount(
            MountPointWithPath mount,
            TreeChangedNode changedTree)
        {
            ChangedTree = changedTree;
            Mount = mount;
        }

        public static ChangesByMount Build(
            MountPointWithPath mount, TreeChangedNode tree, WorkspaceXlinkList xlinks)
        {
            ChangesByMount result = new ChangesByMount(mount, tree);

            if (tree == null || !tree.HasChildren)
                return result;

            WalkChildren(tree, result, xlinks);

            return result;
        }

        static void WalkChildren(
            TreeChangedNode parent, ChangesByMount parentMount, WorkspaceXlinkList xlinks)
        {
            // Iterates backwards because the child at index i may be removed; that only shifts
            // entries already visited.
            for (int i = parent.ChildrenCount - 1; i >= 0; i--)
            {
                TreeChangedNode child = parent.GetChildAt(i);

                if (child.CheckedOut && child.ItemFSProtection != -1)
                {
                    child.CheckinData = new CheckinItemData();
                    child.CheckinData.ItemFSProtection = child.ItemFSProtection;
                }

                if (!child.Xlinked && !child.HasChildren)
                    continue;

                if (!child.Xlinked)
                {
                    WalkChildren(child, parentMount, xlinks);
                    continue;
                }

                parent.RemoveChild(child);

                // A deleted xlink, or one missing from the list, gets null. The replacement node
                // then falls back to the node's own client xlink, and its subtree is not split
                // off.
                WorkspaceXlink wkXlink = child.Deleted ? null :
                    xlinks.GetById(MountPointId.BuildForXlink(
                        child.Xlink.GUID, parentMount.Mount.Id));

                TreeChangedNode node = BuildChangedXlinkNode(child, wkXlink);

                parent.AddChild(node);

                if (!child.HasChildren || wkXlink == null)
                    continue;

                // The detached child now acts as a mount root, so its name, xlink and protection
                // are cleared before it is wrapped.
                child.Name = string.Empty;
                child.Xlink = null;
                child.ItemFSProtection = -1;

                ChangesByMount nestedMount = new ChangesByMount(
                    new MountPointWithPath(wkXlink.MountId, wkXlink.RepSpec, wkXlink.Path),
                    child);

                parentMount.Children.Add(nestedMount);

                WalkChildren(child, nestedMount, xlinks);
            }
        }

        static TreeChangedNode BuildChangedXlinkNode(TreeChangedNode node, ClientXlink wkXlink)
        {
            return new TreeChangedNode(wkXlink == null ? node.ClientXLink : wkXlink)
            {
                Name = node.Name,
                Status = node.Status,
                CheckedOut = node.CheckedOut,
                ItemFSProtection = node.ItemFSProtection
            };
        }
    }
}
