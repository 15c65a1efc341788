/*
 * Represents a node in a tree of items under mount points, holding an item's name, revision info,
 * mount, optional xlink and local file info, plus checked, loaded and loaded-on-server flags.
 * Children are attached one at a time through AddChild, so callers build the tree downward from a
 * root. Several getters derive their answer from which optional parts are set: no revision info
 * means a directory, an xlink's GUID comes before the revision's item id, and local info's
 * timestamp comes before the revision's. The checked flag starts equal to the loaded flag and then
 * changes through its setter, ToggleCheck or SetUncheckedNotLodedContentAsCheckedLoaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.Utils;

namespace Codice.Client.Common.GameUI
{
    /// <summary>
    /// In the debugger the node shows as its name, an at sign, then its mount's repository name.
    /// </summary>
    [DebuggerDisplay("{mName}@{mMount.RepSpec.Name}")]
    public class ConfigurationTreeNode
    {
        public bool IsLoaded { get { return mbIsLoaded; } }
        public bool IsLoadedOnServer { get { return mbIsLoadedOnServer; } }
        public bool IsChecked { get { return mbIsChecked; } set { mbIsChecked = value; } }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public RevisionInfo RevInfo
        {
            get
            {
                return mRevInfo;
            }
        }

        public RepositorySpec RepSpec
        {
            get
            {
                return mMount.RepSpec;
            }
        }

        public MountPoint Mount
        {
            get
            {
                return mMount;
            }
        }

        public ClientXlink Xlink
        {
            get
            {
                return mXlink;
            }
        }

        public List<ConfigurationTreeNode> Children
        {
            get
            {
                return mChildren;
            }
        }

        public bool HasChildren
        {
            get
            {
                return Children != null && Children.Count > 0;
            }
        }

        public FileLocalInfo LocalInfo
        {
            get
            {
                return mLocalInfo;
            }
        }

        public string Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
            }
        }

        public bool IsXlink
        {
            get
            {
                return mXlink != null;
            }
        }

        public int ItemFsProtection
        {
            get { return mItemFsProtection; }
        }

        /// <summary>
        /// A node without revision info, such as one built by the protected constructor, counts as
        /// a directory.
        /// </summary>
        public virtual bool IsDirectory
        {
            get
            {
                return mRevInfo == null || mRevInfo.Type == EnumRevisionType.enDirectory;
            }
        }

        /// <summary>
        /// An added item is marked by both Id and ParentId being -1. A node without revision info
        /// is never reported as added.
        /// </summary>
        public bool IsAdded
        {
            get
            {
                return mRevInfo != null && mRevInfo.Id == -1 && mRevInfo.ParentId == -1;
            }
        }

        /// <summary>
        /// Local info takes priority over revision info. With neither set, the timestamp is
        /// DateTime.MinValue.
        /// </summary>
        public virtual DateTime Timestamp
        {
            get
            {
                if (mLocalInfo != null)
                    return mLocalInfo.UtcTimestamp;

                return mRevInfo != null ?
                    mRevInfo.UtcTimeStamp: DateTime.MinValue;
            }
        }

        /// <summary>
        /// The xlink GUID takes priority over the revision item id, so the returned object's type
        /// depends on which one is set. With neither set, the assertion gets a false condition and
        /// the getter returns null.
        /// </summary>
        public object ItemId
        {
            get
            {
                if (mXlink != null)
                    return mXlink.GUID;

                if (mRevInfo != null)
                    return mRevInfo.ItemId;

                CmAssert.AssertTrue(false, "The node has not any type of id");
                return null;
            }
        }

        public bool IsUnresolvedXlink
        {
            get
            {
                return mXlink != null && mXlink.IsUnresolved;
            }                
        }

        /// <summary>
        /// The size is copied from revInfo, or set to 0 when revInfo is null. Checked starts equal
        /// to loaded, so a loaded node begins checked.
        /// </summary>
        public ConfigurationTreeNode(
            string name,
            RevisionInfo revInfo,
            MountPoint mount,
            FileLocalInfo localInfo,
            ClientXlink xlink,
            int itemFsProtection,
            bool bIsLoaded)
        {
            mName = name;
            mRevInfo = revInfo;
            mSize = revInfo != null ? revInfo.Size : 0;
            mMount = mount;
            mXlink = xlink;
            mbIsLoaded = bIsLoaded;
            mLocalInfo = localInfo;
            mItemFsProtection = itemFsProtection;

            mbIsChecked = bIsLoaded;
        }

        /// <summary>
        /// For subclasses only. No revision info, local info or xlink is set, so IsDirectory is
        /// true, IsXlink is false and ItemFsProtection stays at its default of -1.
        /// </summary>
        protected ConfigurationTreeNode(
            string name,
            MountPoint mount,
            bool bIsLoaded,
            long size)
        {
            mName = name;
            mSize = size;
            mMount = mount;
            mbIsLoaded = bIsLoaded;

            mbIsChecked = bIsLoaded;
        }

        public long GetSize()
        {
            return mSize;
        }

        /// <summary>
        /// Replaces the size taken at construction; GetSize returns whatever value was set last.
        /// </summary>
        public void SetCalculatedSize(long size)
        {
            mSize = size;
        }

        public void SetAsLoadedOnServer()
        {
            mbIsLoadedOnServer = true;
        }

        /// <summary>
        /// The list is created with the first child, so Children stays null until then. HasChildren
        /// treats null and empty the same way.
        /// </summary>
        public void AddChild(ConfigurationTreeNode child)
        {
            if (mChildren == null)
                mChildren = new List<ConfigurationTreeNode>();
            mChildren.Add(child);
        }

        public void ToggleCheck()
        {
            mbIsChecked = !mbIsChecked;
        }

        /// <summary>
        /// Only an xlink node that is not loaded may take a revision. The node check runs first, so
        /// a node of the wrong kind throws NotSupportedException even when rev is null.
        /// </summary>
        public void SetHeadXlinkRooRevision(RevisionInfo rev)
        {
            if (mXlink == null || mbIsLoaded)
                throw new NotSupportedException("The revision can only be set for a head xlink node.");

            if (rev == null)
                throw new ArgumentNullException("rev");

            mRevInfo = rev;
        }

        /// <summary>
        /// Asserts the precondition that the node is neither checked nor loaded, then sets both
        /// flags to true.
        /// </summary>
        public void SetUncheckedNotLodedContentAsCheckedLoaded()
        {
            CmAssert.AssertTrue(
                !mbIsChecked && !mbIsLoaded,
                "The node cannot be set as checked loaded");

            mbIsChecked = true;
            mbIsLoaded = true;
        }

        public void SetLocalInfo(FileLocalInfo localInfo)
        {
            mLocalInfo = localInfo;
        }

        public void SetNameForTesting(string name)
        {
            mName = name;
        }

        long mSize = 0;
        bool mbIsLoadedOnServer = false;
        bool mbIsChecked;
        bool mbIsLoaded;
        string mName;
        int mItemFsProtection = -1;
        string mStatus = string.Empty;

        RevisionInfo mRevInfo;
        MountPoint mMount;
        FileLocalInfo mLocalInfo;
        ClientXlink mXlink;
        List<ConfigurationTreeNode> mChildren;
    }
}
