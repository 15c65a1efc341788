/*
 * Holds one detected difference for a workspace item: its current and previous path, the revision
 * data on each side, the local file-system node, the mount or xlink it belongs to, and a set of
 * ChangeTypes flags. Properties derive answers from these fields, such as which repository the
 * item belongs to and whether it is a directory, falling back from local data to revision data and
 * then to the disk. The extension and local hash are computed on first request and cached in
 * private fields. GetStatusStrFromChangedType turns the flags into a localized status label by
 * checking them in a fixed precedence and then appending cloaked and hidden-changed suffixes.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;


namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Represents the current difference the client detects between
    /// the workspace status and the repository status.
    /// It can respresent a pending changed on the repository after the last update, a
    /// client side condition, a repositories difference representation, a actual change done or
    /// pending change.
    /// </summary>
    public class ChangeInfo : IFileSystemObject
    {
        public string Path;
        public string OldPath;
        public EnumRevisionType DataType;

        public ClientXlink ClientXLink;
        public MountPointWithPath XlinkParentMount;

        public RevisionInfo RevInfo;
        public RevisionInfo ReplacedRevInfo;

        public FileLocalInfo WkLocalInfo;

        public ChangeTypes ChangeTypes;
        public MountPointWithPath Mount;
        /// <summary>
        /// Items with ClientXLink set report the xlink's repository spec; all others report the
        /// mount's.
        /// </summary>
        public RepositorySpec RepositorySpec
        {
            get
            {
                if (IsXlink)
                {
                    return ClientXLink.RepSpec;
                }
                return Mount.RepSpec;
            }
        }

        public bool IsXlink
        {
            get { return ClientXLink != null; }
        }

        /// <summary>
        /// Prefers the local node when it is present. Only for a missing item does it use the
        /// revision type, and without a revision it asks the disk whether Path is an existing
        /// directory.
        /// </summary>
        public bool IsDirectory
        {
            get
            {
                if (!LocalInfo.IsMissing)
                    return LocalInfo.IsDir;

                if (RevInfo != null)
                    return RevInfo.Type == EnumRevisionType.enDirectory;

                return Directory.Exists(Path);
            }
        }

        /// <summary>
        /// Cached after the first call. A directory yields an empty string and a file the
        /// dot-prefixed suffix of Path, e.g. ".cs" for "src/a.cs". Call ClearExtension if Path or
        /// the directory status changes, or the cached value is returned.
        /// </summary>
        public string GetExtension()
        {
            if (mExtension == null)
            {
                mExtension = IsDirectory ? string.Empty : System.IO.Path.GetExtension(Path);
            }

            return mExtension;
        }

        public int RemovedLevelDepth
        {
            get { return RemovedLvl; }
        }

        public string GetFullPath()
        {
            return Path;
        }

        /// <summary>
        /// Hashes the item at Path once and caches the result; nothing in this class resets the
        /// cache, so a later change to Path still returns the first hash.
        /// </summary>
        public string GetLocalHash()
        {
            if (mLocalHash != null)
                return mLocalHash;

            mLocalHash = BaseServices.CalcHashCode(Path);

            return mLocalHash;
        }

        /// <summary>
        /// True when either the local-move flag or the move flag is present.
        /// </summary>
        public bool IsMoved()
        {
            return ChangeTypesOperator.ContainsAny(ChangeTypes,
                Codice.Client.Commands.ChangeTypes.LocallyMoved | Codice.Client.Commands.ChangeTypes.Moved);
        }

        public bool IsPrivate()
        {
            return ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Private);
        }

        /// <summary>
        /// Ignored and Private take precedence over every other flag. For any other item the
        /// controlled-status label is built and the Cloaked and HiddenChanged suffixes are added,
        /// e.g. Replaced|Changed|CheckedOut|Cloaked gives "Replaced / &lt;checked-out changed&gt; /
        /// Cloaked".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStatusStrFromChangedType(bool checkedForChanged)
        {
            if (ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Ignored))
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Ignored);

            if (ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Private))
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Private);

            string baseStatus = GetStatusStrFromControlledChangedType(checkedForChanged);
            return AppendCloakedAndHiddenChanged(baseStatus, ChangeTypes);
        }

        /// <summary>
        /// Precedence is deleted, then moved, then added, then copied or replaced. For delete and
        /// move the locally-done label is chosen whenever its local flag is set, even if the other
        /// flag is set too.
        /// </summary>
        string GetStatusStrFromControlledChangedType(bool checkedForChanged)
        {
            if (ChangeTypesOperator.ContainsAny(ChangeTypes,
                Codice.Client.Commands.ChangeTypes.Deleted | Codice.Client.Commands.ChangeTypes.LocallyDeleted))
            {
                return ChangeTypesOperator.AreAllSet(ChangeTypes,
                        Codice.Client.Commands.ChangeTypes.LocallyDeleted) ?
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RemovedLocally) :
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Removed);
            }

            if (ChangeTypesOperator.ContainsAny(ChangeTypes, Codice.Client.Commands.ChangeTypes.LocallyMoved | Codice.Client.Commands.ChangeTypes.Moved))
            {
                return ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.LocallyMoved) ?
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MovedLocally) :
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Moved);
            }

            if (ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Added))
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Added);

            if (!ChangeTypesOperator.ContainsAny(ChangeTypes,
                Codice.Client.Commands.ChangeTypes.Copied | Codice.Client.Commands.ChangeTypes.Replaced))
            {
                return GetModifiedStatusStrFromControlledChangedType(checkedForChanged);
            }

            // Replaced is chosen over Copied when both flags are present.
            string sWhichChange = ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Replaced) ? BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Replaced) : BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Copied);

            // A copy or replace without Changed or CheckedOut stays a single label; otherwise the
            // modification label is appended after " / ".
            if (!ChangeTypesOperator.ContainsAny(ChangeTypes, Codice.Client.Commands.ChangeTypes.Changed | Codice.Client.Commands.ChangeTypes.CheckedOut))
            {
                return sWhichChange;
            }

            return sWhichChange + " / " + GetModifiedStatusStrFromControlledChangedType(checkedForChanged);
        }

        /// <summary>
        /// Changed together with CheckedOut gives a combined label and Changed alone its own label.
        /// Without CheckedOut the result is empty. A bare checkout is labelled unchanged only when
        /// checkedForChanged is true; otherwise it gets the plain checked-out label.
        /// </summary>
        string GetModifiedStatusStrFromControlledChangedType(bool checkedForChanged)
        {
            if (ChangeTypesOperator.AreAllSet(ChangeTypes,
                Codice.Client.Commands.ChangeTypes.Changed | Codice.Client.Commands.ChangeTypes.CheckedOut))
            {
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckedOutChangedKey);
            }

            if (ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.Changed))
                return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Changed);

            if (!ChangeTypesOperator.AreAllSet(ChangeTypes, Codice.Client.Commands.ChangeTypes.CheckedOut))
                return string.Empty;

            if (checkedForChanged)
            {
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CheckedOutUnchangedKey);
            }

            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckedOutKey);
        }

        /// <summary>
        /// Suffixes are joined with " / " in a fixed order, cloaked first, so both flags give "base
        /// / Cloaked / HiddenChanged".
        /// </summary>
        static string AppendCloakedAndHiddenChanged(string baseStatus, ChangeTypes changeTypes)
        {
            if (ChangeTypesOperator.AreAllSet(changeTypes, Codice.Client.Commands.ChangeTypes.Cloaked))
            {
                baseStatus = string.Format("{0} / {1}", baseStatus,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Cloaked));
            }

            if (ChangeTypesOperator.AreAllSet(changeTypes, Codice.Client.Commands.ChangeTypes.HiddenChanged))
            {
                baseStatus = string.Format("{0} / {1}", baseStatus,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.HiddenChanged));
            }

            return baseStatus;
        }

        internal void ClearExtension()
        {
            mExtension = null;
        }

        string mLocalHash = null;

        string mExtension = null;

        internal bool bIsEmptyDir = true;

        internal int BestLvlMatch = -1;

        /// <summary>
        /// Starts at zero and is read publicly through RemovedLevelDepth.
        /// </summary>
        internal int RemovedLvl = 0;

        /// <summary>
        /// Defaults to FsNode.Missing rather than null, so IsDirectory can read LocalInfo.IsMissing
        /// before any node is assigned.
        /// </summary>
        public FsNode LocalInfo = FsNode.Missing;

        public double SimilarityPerUnit = 1;
    }
}
