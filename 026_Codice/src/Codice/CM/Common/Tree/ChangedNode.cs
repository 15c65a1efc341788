/*
 * A TreeNode subtype that carries a TreeNodeStatus, a checked-out flag, optional checkin results
 * and an optional Xlink. Its name matching, item-id matching and add checks all ignore nodes whose
 * status is Deleted or MovedSrc. Name matching goes through the shared FSComparer. Equality
 * compares status and name, then either the xlink GUID or the revision identity. ItemId falls back
 * from the xlink GUID to the revision's item id, and then to -1.
 */
using System;

using Codice.CM.Common;

namespace Codice.CM.Common.Tree
{
    /// <summary>
    /// This is the node used in updaters (local tree update), and for checkins, revtree does not use it.
    /// It includes information about the "modification" that has to be done to the node (changed, moved, checked-out...)
    /// </summary>
    [Serializable]
    public class ChangedNode : TreeNode
    {
        public ChangedNode(string name, RevisionInfo revInfo, TreeNodeStatus status)
            : base(name, revInfo)
        {
            mStatus = status;
        }
        /// <summary>
        /// An xlink node starts with an empty name, no RevInfo and Normal status, so IsDirectory
        /// falls through to CheckinData or HasChildren for it.
        /// </summary>
        public ChangedNode(Xlink xlink)
            : this(string.Empty, null, TreeNodeStatus.Normal)
        {
            Xlink = xlink;
        }

        public bool CheckedOut = false;

        // During checkin we might need to compare with the new status
        // using the FileInfo and the checked-in manager will send
        // this information on checkin ends
        public CheckinItemData CheckinData = null;

        /// <summary>
        /// Reports a change when the node is checked out, when the revision ids differ, or when the
        /// other node is a directory. Only equal ids on a non-directory with no checkout give
        /// false. RevInfo must be non-null on both nodes here.
        /// </summary>
        public override bool NodeChanged(TreeNode node)
        {
            if (CheckedOut)
                return true;

            if (RevInfo.Id != node.RevInfo.Id)
                return true;

            if (node.RevInfo.Type == EnumRevisionType.enDirectory)
            {
                // we already know the id's are different
                return true;
            }
            return false;
        }

        public override bool IsDirectory()
        {
            // Checked in order: the RevInfo type, then the CheckinData type, then whether the node
            // has children.
            if (RevInfo != null)
            {
                return RevInfo.Type == EnumRevisionType.enDirectory;
            }

            if (CheckinData != null)
            {
                return CheckinData.Type == EnumRevisionType.enDirectory;
            }
            return HasChildren;
        }

        protected override bool AreNamedEqual(string name)
        {
            // Deleted and move-source entries never match a name, so a lookup by name finds only
            // the remaining entries.
            if (Deleted || MovedSrc)
                return false;

            // Case handling follows whatever INameComparer was given to FSComparer.Init; without
            // one, names must be identical.
            return FSComparer.Get().IsSameName(Name, name);
        }

        protected override bool HasSameItemId(object itemId)
        {
            if (Deleted || MovedSrc)
                return false;

            return ItemId.Equals(itemId);
        }

        protected override bool NeedsCheckAdd()
        {
            if (Deleted || MovedSrc)
                return false;

            return true;
        }

        /// <summary>
        /// Checks run in this order: reference, type, status, name, then xlink presence. Xlinked
        /// nodes are then equal by xlink GUID alone, ignoring RevInfo.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            ChangedNode node = obj as ChangedNode;
            if (node == null)
                return false;

            if (Status != node.Status)
                return false;

            if (Name != node.Name)
                return false;

            if (Xlinked != node.Xlinked)
                return false;

            if (Xlinked)
                return Xlink.GUID == node.Xlink.GUID;

            // Two nodes with no RevInfo are equal; one missing and one present are not.
            if (RevInfo == null || node.RevInfo == null)
                return (RevInfo == node.RevInfo);

            if (RevInfo.ItemId != node.RevInfo.ItemId)
                return false;

            if (RevInfo.Id != node.RevInfo.Id)
                return false;

            // Nodes with the same item id and revision id still differ if they belong to different
            // repositories.
            return RevInfo.RepId.Equals(node.RevInfo.RepId);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public TreeNodeStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        public override object ItemId
        {
            get
            {
                // The xlink GUID takes priority over RevInfo; a node with neither returns the
                // boxed int -1.
                if (Xlink != null)
                    return Xlink.GUID;

                if (RevInfo != null)
                    return RevInfo.ItemId;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Each of these except Xlinked reads Status, so setting Status changes them together.
        /// </summary>
        public bool Moved { get { return MovedSrc || MovedDst; } }
        public bool MovedSrc { get { return Status == TreeNodeStatus.MovedSrc; } }
        public bool MovedDst { get { return Status == TreeNodeStatus.MovedDst; } }
        public bool Deleted { get { return Status == TreeNodeStatus.Deleted; } }
        public bool Copied { get { return Status == TreeNodeStatus.Copied; } }
        public bool Added { get { return Status == TreeNodeStatus.Added; } }
        public bool Normal { get { return Status == TreeNodeStatus.Normal; } }
        public bool Xlinked { get { return Xlink != null; } }

        protected TreeNodeStatus mStatus;
        public Xlink Xlink;
    }
}
