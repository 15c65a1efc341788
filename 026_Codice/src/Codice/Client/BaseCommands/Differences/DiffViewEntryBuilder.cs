/*
 * Builds DiffViewEntry objects describing added, deleted, changed and moved items, both for plain
 * revisions and for xlinks. Added and moved-without-base entries fill only Right and are marked
 * OnlyRight, deleted entries fill only Left and are marked OnlyLeft. Changed entries and moves
 * with a base fill both sides and then derive Different or Equals from file protections and
 * content hashes. Revision sides get an owner name and changeset text from the revision; xlink
 * sides get readable text from a generator built with the branch resolver.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewEntryBuilder
    {
        public DiffViewEntryBuilder(BranchResolver brResolver)
        {
            mXlinkDataGenerator = new HumanReadableXlinkDataGenerator(brResolver);
        }

        /// <summary>
        /// Mount, data type and local flag are set before FillEntryDataFromRev, which reads the
        /// side's RepositorySpec to resolve the owner name.
        /// </summary>
        public DiffViewEntry CreateAddedReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            string path,
            EnumRevisionType dataType,
            bool bIsLocalData)
        {
            DiffViewEntry result = new DiffViewEntry();

            result.Type = EnumCodeReviewEntryType.OnlyRight;
            result.Path = path;
            result.Right.Mount = mount;
            result.Right.DataType = dataType;
            result.Right.bLocalData = bIsLocalData;

            FillEntryDataFromRev(result.Right, revInfo);

            return result;
        }

        /// <summary>
        /// Right is replaced by xlink data; a null xlink yields an empty CodeReviewXlinkData with
        /// no mount or text.
        /// </summary>
        public DiffViewEntry CreateXlinkAddedReviewEntry(
            MountPoint mount,
            Xlink xlink,
            string path)
        {
            return new DiffViewEntry()
            {
                Path = path,
                Type = EnumCodeReviewEntryType.OnlyRight,
                Right = GetEntryDataFromXlink(mount, xlink)
            };
        }

        public DiffViewEntry CreateDeletedReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            string path,
            EnumRevisionType dataType)
        {
            DiffViewEntry result = new DiffViewEntry();

            result.Type = EnumCodeReviewEntryType.OnlyLeft;
            result.Path = path;
            result.Left.Mount = mount;
            result.Left.DataType = dataType;
            
            FillEntryDataFromRev(result.Left, revInfo);

            return result;
        }

        public DiffViewEntry CreateXlinkDeletedReviewEntry(
            MountPoint mount,
            Xlink xlink,
            string path)
        {
            return new DiffViewEntry()
            {
                Path = path,
                Type = EnumCodeReviewEntryType.OnlyLeft,
                Left = GetEntryDataFromXlink(mount, xlink)
            };
        }

        /// <summary>
        /// Only Right carries the local-data flag. The type is computed here from hashes and from
        /// whatever protections the sides hold by default.
        /// </summary>
        public DiffViewEntry CreateChangedReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            RevisionInfo baseRevInfo,
            string path,
            EnumRevisionType dataType,
            bool bIsLocalData)
        {
            DiffViewEntry result = new DiffViewEntry();

            result.Path = path;
            result.Right.Mount = mount;
            result.Right.DataType = dataType;
            result.Right.bLocalData = bIsLocalData;
            result.Left.Mount = mount;
            result.Left.DataType = dataType;

            FillEntryDataFromRev(result.Right, revInfo);
            FillEntryDataFromRev(result.Left, baseRevInfo);

            CalculateTypeFromContent(result);

            return result;
        }

        /// <summary>
        /// Protections are assigned after the changed entry is built, so the type is computed
        /// again. Example: equal hashes but baseFsProt 420 and fsProt 493 turn Equals into
        /// Different.
        /// </summary>
        public DiffViewEntry CreateChangedWithFsProtReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            RevisionInfo baseRevInfo,
            int fsProt,
            int baseFsProt,
            string path,
            EnumRevisionType dataType,
            bool bIsLocalData)
        {
            DiffViewEntry result = CreateChangedReviewEntry(
                mount, revInfo, baseRevInfo, path, dataType, bIsLocalData);

            result.Left.FsProtection = baseFsProt;
            result.Right.FsProtection = fsProt;

            CalculateTypeFromContent(result);

            return result;
        }

        /// <summary>
        /// Both sides come from xlinks; the type is then derived from the data those sides carry.
        /// </summary>
        public DiffViewEntry CreateXlinkChangedReviewEntry(
            MountPoint mount,
            Xlink xlink,
            Xlink baseXlink,
            string path)
        {
            DiffViewEntry result = new DiffViewEntry();

            result.Path = path;
            result.Right = GetEntryDataFromXlink(mount, xlink);
            result.Left = GetEntryDataFromXlink(mount, baseXlink);

            CalculateTypeFromContent(result);

            return result;
        }

        public DiffViewEntry CreateXlinkChangedWithFsProtReviewEntry(
            MountPoint mount,
            Xlink xlink,
            Xlink baseXlink,
            int fsProt,
            int baseFsProt,
            string path)
        {
            DiffViewEntry result = CreateXlinkChangedReviewEntry(
                mount, xlink, baseXlink, path);

            result.Left.FsProtection = baseFsProt;
            result.Right.FsProtection = fsProt;

            CalculateTypeFromContent(result);

            return result;
        }

        /// <summary>
        /// A move without a base revision is treated like an addition: only Right is filled and
        /// Left stays untouched.
        /// </summary>
        public MovedCodeReviewEntry CreateMovedReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            string dstPath,
            string srcPath,
            EnumRevisionType dataType)
        {
            MovedCodeReviewEntry result = new MovedCodeReviewEntry();
        
            result.Type = EnumCodeReviewEntryType.OnlyRight;
            result.Path = dstPath;
            result.MovedFromPath = srcPath;
            result.Right.Mount = mount;
            result.Right.DataType = dataType;

            FillEntryDataFromRev(result.Right, revInfo);

            return result;
        }

        /// <summary>
        /// With a base revision the type is computed, so a move with unchanged content and
        /// protections yields Equals; MovedFromPath still records the source path.
        /// </summary>
        public MovedCodeReviewEntry CreateMovedWithBaseRevReviewEntry (
            MountPoint mount,
            RevisionInfo revInfo,
            RevisionInfo baseRev,
            string dstPath,
            string srcPath,
            EnumRevisionType dataType)
        {
            MovedCodeReviewEntry result = new MovedCodeReviewEntry();
        
            result.Path = dstPath;
            result.MovedFromPath = srcPath;
            result.Right.Mount = mount;
            result.Right.DataType = dataType;
            result.Left.Mount = mount;
            result.Left.DataType = dataType;

            FillEntryDataFromRev(result.Right, revInfo);
            FillEntryDataFromRev(result.Left, baseRev);

            CalculateTypeFromContent(result);

            return result;
        }

        /// <summary>
        /// Different when protections differ or both revisions exist with unequal hashes; otherwise
        /// Equals. Example: Left revision null, Right present, equal protections gives Equals.
        /// </summary>
        public static void CalculateTypeFromContent (DiffViewEntry entry)
        {
            if (HasFsChanges(entry) || HasContentChanges(entry))
            {
                entry.Type = EnumCodeReviewEntryType.Different;
                return;
            }

            entry.Type = EnumCodeReviewEntryType.Equals;
        }

        /// <summary>
        /// Revision is assigned even when null; in that case owner and RevSpec keep their previous
        /// values.
        /// </summary>
        void FillEntryDataFromRev(CodeReviewData data, RevisionInfo revInfo)
        {
            data.Revision = revInfo;

            if (revInfo == null)
                return;

            data.Owner = GetNameFromSEID(
                data.RepositorySpec.Server, revInfo.Owner);
            data.RevSpec = revInfo.ChangesetToString();
        }

        CodeReviewXlinkData GetEntryDataFromXlink(
            MountPoint mount, Xlink xlink)
        {
            CodeReviewXlinkData result = new CodeReviewXlinkData();

            if (xlink == null)
                return result;

            result.XlinkData = mXlinkDataGenerator.GetXlinkData(
                mount.RepSpec, xlink);
            result.Mount = mount;
            return result;
        }

        string GetNameFromSEID(string server, SEID seid)
        {
            return UserInfo.Get().GetNameFromSeidOnServer(server, seid);
        }

        /// <summary>
        /// A missing side counts as no protection change.
        /// </summary>
        static bool HasFsChanges(DiffViewEntry entry)
        {
            if (entry.Left != null && entry.Right != null &&
                entry.Left.FsProtection != entry.Right.FsProtection)
                return true;

            return false;
        }

        /// <summary>
        /// Content counts as changed only when both sides and both revisions exist and their hashes
        /// differ.
        /// </summary>
        static bool HasContentChanges(DiffViewEntry entry)
        {
            if (entry.Left != null && entry.Right != null &&
                entry.Left.Revision != null && entry.Right.Revision != null &&
                !entry.Left.Revision.Hash.Equals(entry.Right.Revision.Hash))
                return true;

            return false;
        }

        /// <summary>
        /// Created once per builder from the branch resolver and shared by all xlink entries.
        /// </summary>
        HumanReadableXlinkDataGenerator mXlinkDataGenerator;
    }
}
