/*
 * Turns Difference records from a tree comparison into DiffViewEntry objects. Each record is
 * routed by its status and by whether it is an xlink, and every non-xlink entry gets a revision
 * type computed from a client path. Only non-xlink Changed entries are also stored in an index
 * keyed by mount id and then by right-side revision id, which GetChanged reads back and Clear
 * empties. SetFileTypeChecker swaps the checker used for type detection, and the new checker
 * applies only to entries adapted after the call.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.Client.Common;

using Path = System.IO.Path;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewEntryClientDiffAdapter
    {
        /// <summary>
        /// wkPath may be null, and GetClientPath then passes repository paths through unchanged
        /// when detecting revision types.
        /// </summary>
        public DiffViewEntryClientDiffAdapter(
            BranchResolver brResolver,
            FileTypeChecker fileTypeChecker,
            string wkPath)
        {
            mBuilder = new DiffViewEntryBuilder(brResolver);
            mFileTypeChecker = fileTypeChecker;
            mWkPath = wkPath;
        }

        public void Clear()
        {
            // Run this before adapting a new batch of differences. AddChanged uses Dictionary.Add,
            // which throws when a revision id is already indexed under the same mount.
            mChangedByRevIdByMount.Clear();
        }

        public DiffViewEntry Adapt(MountPoint mount, Difference diff)
        {
            // The as-casts give null when the runtime type does not fit the status. Changed, Added
            // and Deleted expect DiffChanged, and Moved expects DiffMoved, so a mismatched record
            // reaches its Create method as null.
            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Changed:
                    return CreateChangedReviewEntry(mount, diff as DiffChanged);
                case Difference.DiffNodeStatus.Added:
                    return CreateAddedReviewEntry(mount, diff as DiffChanged);
                case Difference.DiffNodeStatus.Deleted:
                    return CreateDeletedReviewEntry(mount, diff as DiffChanged);
                case Difference.DiffNodeStatus.Moved:
                    return CreateMovedReviewEntry(mount, diff as DiffMoved);
            }

            // Any other status yields null, so callers must cope with a missing entry.
            return null;
        }

        public DiffViewEntry GetChanged(MountPoint mount, RevisionInfo revInfo)
        {
            Dictionary<long, DiffViewEntry> changesByRevId;

            // This is a two-level lookup, first by mount id and then by right-side revision id,
            // and a miss at either level returns null.
            if (!mChangedByRevIdByMount.TryGetValue(
                    mount.Id,
                    out changesByRevId))
                return null;

            DiffViewEntry change;

            if (changesByRevId.TryGetValue(revInfo.Id, out change))
                return change;

            return null;
        }

        public void SetFileTypeChecker(
            FileTypeChecker fileTypeChecker)
        {
            mFileTypeChecker = fileTypeChecker;
        }

        DiffViewEntry CreateChangedReviewEntry(
            MountPoint mount,
            DiffChanged node)
        {
            if (node is DiffXlinkChanged)
            {
                var xlinkChanged = (DiffXlinkChanged) node;

                // The left side shows the base xlink only when IsContentChanged is true. Otherwise
                // both sides point at the current xlink and differ only in the protection values
                // passed along.
                Xlink leftXlink = xlinkChanged.IsContentChanged ?
                    xlinkChanged.BaseXlink : xlinkChanged.Xlink;

                // Xlink entries return here without reaching AddChanged, so GetChanged never finds
                // them.
                return mBuilder.CreateXlinkChangedWithFsProtReviewEntry(
                    mount,
                    xlinkChanged.Xlink,
                    leftXlink,
                    node.ItemFSProtection,
                    node.BaseItemFSProtection,
                    node.Path);
            }

            // When only the file-system protection changed, the right revision is reused as the
            // left. Both sides then carry the same content revision and only the two protection
            // values differ; in every other case the base revision is the left.
            RevisionInfo left = node.OnlyChangedItemFsProtection ?
                node.RevInfo : node.Base;

            var diffChange = mBuilder.CreateChangedWithFsProtReviewEntry(
                mount,
                node.RevInfo,
                left,
                node.ItemFSProtection,
                node.BaseItemFSProtection,
                node.Path,
                RevisionType.GetType(
                    GetClientPath(mWkPath, node.Path),
                    node.RevInfo.Type,
                    mFileTypeChecker),
                false);

            // The entry is indexed so GetChanged can later find it by mount and by right-side
            // revision id.
            AddChanged(diffChange);

            return diffChange;
        }

        DiffViewEntry CreateAddedReviewEntry(
            MountPoint mount,
            DiffChanged node)
        {
            // Added xlinks skip revision-type detection and are built from the current xlink and
            // path alone.
            if (node is DiffXlinkChanged)
            {
                return mBuilder.CreateXlinkAddedReviewEntry(
                    mount, ((DiffXlinkChanged)node).Xlink, node.Path);
            }

            return mBuilder.CreateAddedReviewEntry(
                mount,
                node.RevInfo,
                node.Path,
                RevisionType.GetType(
                    GetClientPath(mWkPath, node.Path),
                    node.RevInfo.Type,
                    mFileTypeChecker),
                false);
        }

        DiffViewEntry CreateDeletedReviewEntry(
            MountPoint mount,
            DiffChanged node)
        {
            if (node is DiffXlinkChanged)
            {
                return mBuilder.CreateXlinkDeletedReviewEntry(
                    mount, ((DiffXlinkChanged)node).Xlink, node.Path);
            }

            return mBuilder.CreateDeletedReviewEntry(
                mount,
                node.RevInfo,
                node.Path,
                RevisionType.GetType(
                    GetClientPath(mWkPath, node.Path),
                    node.RevInfo.Type,
                    mFileTypeChecker));
        }

        /// <summary>
        /// The builder receives the destination and source paths, but the revision type is computed
        /// from node.Path.
        /// </summary>
        MovedCodeReviewEntry CreateMovedReviewEntry(MountPoint mount, DiffMoved node)
        {
            return mBuilder.CreateMovedReviewEntry(
                mount,
                node.RevInfo,
                node.DstPath,
                node.SrcPath,
                RevisionType.GetType(
                    GetClientPath(mWkPath, node.Path),
                    node.RevInfo.Type,
                    mFileTypeChecker));
        }

        void AddChanged(DiffViewEntry change)
        {
            // Entries with no right revision or no mount are left out of the index.
            if (change.Right.Revision == null || change.Mount == null)
                return;

            Dictionary<long, DiffViewEntry> changesByRevId;

            if (!mChangedByRevIdByMount.TryGetValue(
                    change.Mount.Id,
                    out changesByRevId))
            {
                // Each mount's inner dictionary is created on first use.
                changesByRevId = new Dictionary<long, DiffViewEntry>();
                mChangedByRevIdByMount.Add(change.Mount.Id, changesByRevId);
            }

            changesByRevId.Add(change.Right.Revision.Id, change);
        }

        /// <summary>
        /// Without a workspace path, the repository path is returned as is. Otherwise it is
        /// converted into a workspace path using the platform's directory separator.
        /// </summary>
        static string GetClientPath(
            string wkPath, string nodePath)
        {
            if (wkPath == null)
                return nodePath;

            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkPath, nodePath,
                Path.DirectorySeparatorChar);
        }

        readonly DiffViewEntryBuilder mBuilder;
        /// <summary>
        /// This field is not readonly because SetFileTypeChecker replaces it.
        /// </summary>
        FileTypeChecker mFileTypeChecker;
        readonly string mWkPath;

        /// <summary>
        /// AddChanged fills this index, which maps a mount id to a map from right revision id to
        /// the changed entry.
        /// </summary>
        readonly Dictionary<MountPointId, Dictionary<long, DiffViewEntry>>
            mChangedByRevIdByMount = new Dictionary<MountPointId, Dictionary<long, DiffViewEntry>>();
    }
}
