/*
 * Makes workspace tree nodes that the operations checker can change without touching the
 * originals. CreateNode makes a new standard or xlink node on the mount's repository.
 * BuildChangedNode clones an existing node and gives the clone the very same child objects. A
 * made-up directory revision is built lazily and cached for xlink nodes that arrive without a
 * revision.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;

using Codice.CM.Common.Tree;
using System;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal class ChangedWkNodeBuilder
    {
        internal ChangedWkNodeBuilder(MountPointWithPath mount)
        {
            mMount = mount;
        }

        internal WorkspaceTreeNode CreateNode(
            string name,
            RevisionInfo revInfo,
            Xlink xlink,
            int itemFsProtection)
        {
            // Without an xlink, a standard node is created with the mount's repository spec.
            if (xlink == null)
                return WorkspaceNodeBuilder.CreateStandardNode(
                    mMount.RepSpec, revInfo, null, name, itemFsProtection);

            // An xlink node is always given a revision; a missing one is replaced by the single
            // cached revision from GetFakeXlinkRootRev.
            if (revInfo == null)
                revInfo = GetFakeXlinkRootRev();

            return WorkspaceNodeBuilder.CreateXlinkNode(
                mMount.RepSpec, revInfo, null, name, itemFsProtection,
                ClientXlink.Clone(xlink));
        }

        internal WorkspaceTreeNode BuildChangedNode(WorkspaceTreeNode node)
        {
            WorkspaceTreeNode result = CreateNode(node);

            if (!node.HasChildren)
                return result;

            // The clone gets the source's own child objects, so only this one level is duplicated;
            // a deeper edit has to clone every node on its path.
            result.InitChildrenWithKnownSize(node.ChildrenCount);

            foreach (WorkspaceTreeNode n in node.Children)
                WorkspaceTreeNode.Raw.AddWithoutParentUpdate(result, n);

            return result;
        }

        WorkspaceTreeNode CreateNode(WorkspaceTreeNode node)
        {
            return WorkspaceNodeCloner.CloneNode(node, node.Name);
        }

        RevisionInfo GetFakeXlinkRootRev()
        {
            // Built on first use and then reused by this builder. Its timestamp is taken at that
            // first call, and its owner is the current user's SEID.
            if (mFakeXinkRootRev == null)
            {
                mFakeXinkRootRev = new RevisionInfo();
                mFakeXinkRootRev.Id = 4;
                mFakeXinkRootRev.ParentId = -1;
                mFakeXinkRootRev.BranchId = 3;
                mFakeXinkRootRev.Owner = UserInfo.Get().GetCurrentSEID();
                mFakeXinkRootRev.CheckedOut = false;
                mFakeXinkRootRev.Changeset = 0;
                mFakeXinkRootRev.ItemId = 2;
                mFakeXinkRootRev.Type = EnumRevisionType.enDirectory;
                mFakeXinkRootRev.UtcTimeStamp = DateTime.UtcNow;
            }
            return mFakeXinkRootRev;
        }

        MountPointWithPath mMount;
        RevisionInfo mFakeXinkRootRev;
    }
}
