/*
 * Identifies a mount point as a chain of GUIDs: a parentless root, then one node per nested xlink,
 * each holding a reference to its parent. BuildRootFromSerialization maps a GUID to one of the two
 * fixed root instances and throws NotSupportedException for any other. BuildForXlink adds a child
 * below a given parent. Equality compares GUIDs level by level up the chain, while the hash uses
 * only the node's own GUID. Ids for the same xlink under different parents therefore share a hash
 * code but are not equal.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Commands.Mount
{
    public class MountPointId : IEquatable<MountPointId>
    {
        MountPointId(Guid id, MountPointId parent)
        {
            mId = id;
            mParent = parent;
        }

        public bool IsWorkspaceRoot
        {
            // This is a reference check, since the class does not overload ==; roots obtained from
            // BuildRootFromSerialization are the static instances themselves, so they pass it.
            get { return this == WORKSPACE_ROOT; }
        }

        public bool IsNotLoadedRoot
        {
            get { return this == NOT_LOADED_ROOT; }
        }

        public bool IsRoot
        {
            get { return mParent == null; }
        }

        public MountPointId Parent
        {
            get { return mParent; }
        }

        public Guid Id
        {
            get { return mId; }
        }

        /// <summary>
        /// The new node references parentMountId directly, so children built from one parent share
        /// that parent node.
        /// </summary>
        public static MountPointId BuildForXlink(Guid xlinkId, MountPointId parentMountId)
        {
            CmAssert.CheckForNullParam(parentMountId);

            return new MountPointId(xlinkId, parentMountId);
        }

        public static MountPointId BuildRootFromSerialization(Guid rootId)
        {
            if (IsWorkspaceRootId(rootId))
                return WORKSPACE_ROOT;

            if (IsNotLoadedRootId(rootId))
                return NOT_LOADED_ROOT;

            throw new NotSupportedException(String.Format(
                "The root mount {0} is not supported.", rootId));
        }

        /// <summary>
        /// Walks up to the topmost ancestor, so root, xlinkA, xlinkB reaches the root in two steps,
        /// and reports whether that ancestor is WORKSPACE_ROOT; ids under NOT_LOADED_ROOT give
        /// false.
        /// </summary>
        public bool IsOnWorkspace()
        {
            MountPointId parent = this;
            while (parent.Parent != null)
            {
                parent = parent.Parent;
            }

            return parent.IsWorkspaceRoot;
        }

        public override int GetHashCode()
        {
            return mId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MountPointId);
        }

        /// <summary>
        /// Recurses up both parent chains: ids are equal only when each GUID matches level by level
        /// and both chains end at the same depth.
        /// </summary>
        public bool Equals(MountPointId other)
        {
            if (other == null)
                return false;

            if (mId != other.mId)
                return false;

            if (mParent == null)
                return other.mParent == null;

            return mParent.Equals(other.mParent);
        }

        static bool IsWorkspaceRootId(Guid id)
        {
            return WORKSPACE_ROOT.Id == id;
        }

        static bool IsNotLoadedRootId(Guid id)
        {
            return NOT_LOADED_ROOT.Id == id;
        }

        readonly Guid mId;
        readonly MountPointId mParent;

        /// <summary>
        /// These GUIDs are what BuildRootFromSerialization matches, so changing either one changes
        /// which first segment MountPointIdParser.Parse accepts.
        /// </summary>
        public static readonly MountPointId WORKSPACE_ROOT = new MountPointId(
            new Guid("56E62DD7-241F-41e9-8C6B-DD4CA4513E62"), null);

        public static readonly MountPointId NOT_LOADED_ROOT = new MountPointId(
            new Guid("9C348B6D-0324-448B-B939-E36B5C11A56F"), null);
    }
}
