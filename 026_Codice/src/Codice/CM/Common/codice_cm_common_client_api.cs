/*
 * Declares the shared enums and small interfaces of the client API: item, revision and query
 * kinds, merge, trigger, lock and review values, flag sets for compression, permissions, merge
 * options and features, and the encryption, server identity and default server contracts. Most
 * flags enums give each member one bit so values combine with |; some members span several bits or
 * are zero, which changes what HasFlag answers. A second namespace holds one attribute name
 * constant. Nothing here keeps state or needs a call order.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Net.Http;

namespace Codice.CM.Common
{
    //
    // Enum Definitions
    //

    public enum EnumItemType
    {
        /// <summary>
        /// Numbered by position: enRootDirectory 0, enDirectory 1, enFile 2, enSymLink 3.
        /// </summary>
        enRootDirectory,
        enDirectory,
        enFile,
        enSymLink
    }

    public enum EnumQueryObjectType
    {
        /// <summary>
        /// Values are explicit and contiguous from 0 to 19, so the next free value is 20.
        /// </summary>
        Revision = 0,
        Marker = 1,
        Branch = 2,
        AttributeEntity = 3,
        Attribute = 4,
        LinkEntity = 5,
        Link = 6,
        Merge = 7,
        Changeset = 8,
        Shelve = 9,
        User = 10,
        MergeContributor = 11,
        RemovedRealization = 12,
        MoveRealization = 13,
        ReplicationLog = 14,
        ReplicationSource = 15,
        Review = 16,
        ReviewComment = 17,
        SecuredPath = 18,
        ChangeReviewComment = 19
    }
    /// <summary>
    /// Numbered 0 to 3 by position; a directory is 0 here but 1 in EnumItemType, so converting
    /// between the two needs a mapping rather than a cast.
    /// </summary>
    public enum EnumRevisionType
    {
        enDirectory,
        enTextFile,
        enBinaryFile,
        enSymLink
    }

    /// <summary>
    /// Every value is explicit, so source order does not matter: 58 to 69 have no member and the
    /// highest value is 101. The compiler accepts a duplicate number as an alias of an existing
    /// member, so a new member needs 102 or a number from that gap.
    /// </summary>
    public enum EnumQueryAttributeType
    {
        Id = 0,
        Guid = 1,
        Comment = 2,
        Owner = 3,
        Date = 4,
        AttributeTypeCommon = 5,
        AttributeValueCommon = 6,
        ObjReplicationSourceServer = 7,
        ObjReplicationSourceRepository = 8,
        ObjReplicationSourceId = 9,
        ObjReplicationLogId = 10,
        ObjReplicationSourceDate = 11,
        RevisionType = 12,
        RevisionSize = 13,
        RevisionChangeset = 14,
        RevisionBranch = 15,
        RevisionItem = 16,
        RevisionItemId = 17,
        RevisionParent = 18,
        RevisionLast = 19,
        RevisionReturnParent = 20,
        RevisionWokspaceCheckoutId = 21,
        RevisionArchived = 22,
        /// <summary>
        /// Out of sequence: 95 sits between 22 and 23 in source order.
        /// </summary>
        RevisionShelve = 95,
        MarkerName = 23,
        MarkerBranch = 24,
        MarkerChangeset = 25,
        BranchName = 26,
        BranchParent = 27,
        BranchChangesets = 28,
        BranchItem = 29,
        /// <summary>
        /// 101 is listed before 30, and ReviewModifiedDate takes 100 further down.
        /// </summary>
        BranchLastChangeset = 101, 
        AttributeEntityName = 30,
        AttributeEntitySource = 31,
        AttributeEntityValue = 32,
        AttributeType = 33,
        AttributeSrcObj = 34,
        AttributeValue = 35,
        LinkEntityName = 36,
        LinkEntitySource = 37,
        LinkEntityDestination = 38,
        LinkType = 39,
        LinkSrcObj = 40,
        LinkDstObj = 41,
        MergeSrcBranch = 42,
        MergeDstBranch = 43,
        MergeSrcRev = 44,
        MergeDstRev = 45,
        MergeSrcChangeset = 46,
        MergeDstChangeset = 47,
        UserName = 48,
        UserCode = 49,
        UserGroup = 50,
        UserActive = 51,
        ChangesetId = 52,
        ChangesetBranch = 53,
        ChangesetOnlyWithRevisions = 54,
        ChangesetParent = 55,
        ChangesetReturnParent = 56,
        ShelveId = 57,
        MoveSrcChangeset = 70,
        MoveSrcBranch = 71,
        MoveSrcDirRev = 72,
        MoveDstChangeset = 73,
        MoveDstBranch = 74,
        MoveDstDirRev = 75,
        SourceId = 76,
        SourceServer = 77,
        SourceRepository = 78,
        ReplicationLogId = 79,
        ReplicationLogDate = 80,
        ReplicationLogOwner = 81,
        ReplicationLogPackage = 82,
        ReplicationLogBranch = 83, 
        ReviewTitle = 84,
        ReviewAssignee = 85,
        ReviewStatus = 86,
        ReviewTarget = 87,
        ReviewTargetId = 88,
        ReviewTargetType = 89,
        ReviewModifiedDate = 100,
        CommentRevisionId = 90,
        CommentReviewId = 91,
        CommentLocationSpec = 92,
        CommentParentId = 96,
        CommentType = 97,
        CommentChangesetId = 98,
        CommentAppliedInChangesetId = 99,
        SecuredPath = 93,
        SecuredPathTag = 94
    };

    public enum EnumQueryDirection
    {
        Forward = 0,
        Backward = 1
    }

    /// <summary>
    /// Weight is 0, Recursive 1 and Manual 2 by position, while MergeOptions gives the same three
    /// names the bits 2, 1 and 4, so a cast between the two enums changes meaning.
    /// </summary>
    public enum MergeStrategy: byte
    {
        Weight,
        Recursive,
        Manual
    }

    public enum MergeType : byte
    {
        Merge = 0,
        Cherrypicking = 1,
        /// <summary>
        /// Implicit values continue from 1: IntervalCherrypick 2, CherrypickSubtractive 3,
        /// IntervalCherrypickSubtractive 4 and MergeFromCodiceGameUI 5.
        /// </summary>
        IntervalCherrypick,
        CherrypickSubtractive,
        IntervalCherrypickSubtractive,
        /// <summary>
        /// Not a merge: a pending link of this type tells the server that the check-in comes
        /// from the game UI.
        /// </summary>
        MergeFromCodiceGameUI
    }

    public enum EnumTriggerEventType
    {
        /// <summary>
        /// after is 0 and before 1, so default(EnumTriggerEventType) is after.
        /// </summary>
        after,
        before
    }

    public enum EnumTriggerType
    {
        /// <summary>
        /// Positional values run from add 0 to mvbranch 23, so inserting a member shifts every
        /// later number.
        /// </summary>
        add,
        checkin,
        mkworkspace,
        setselector,
        merge,
        mkrep,
        rmrep,
        mkbranch,
        mklabel,
        mkatt,
        mkreview,
        editreview,
        update,
        clientcheckout,
        clientcheckin,
        security,
        replicationread,
        replicationwrite,
        chattvalue,
        rmchangeset,
        rmbranch,
        rmlabel,
        rmattribute,
        mvbranch,
    }

    /// <summary>
    /// Backed by short: the low bits hold ZLib (2) and bits 8 to 11 hold the external and AES
    /// markers, so ZLib | Aes256 is 2 + 2048 = 2050. None is 0, so HasFlag(None) is true for every
    /// value.
    /// </summary>
    [Serializable]
    [Flags]
    public enum EnumCompressionType : short
    {
        None = 0,
        ZLib = 2,

        NoneExternal = 1 << 8,  // External Data Files
        Aes128 = 1 << 9,        // Encryption Data Files
        Aes192 = 1 << 10,
        Aes256 = 1 << 11,
    }

    [Serializable]
    public enum EnumDataType : short
    {
        /// <summary>
        /// enData is 0 and enExternal 1, stored as a short.
        /// </summary>
        enData,
        enExternal
    }

    /// <summary>
    /// Explicit values with gaps: 5 to 7, 12, 13 and 21 to 99 have no member, and Unknown sits at
    /// 100.
    /// </summary>
    public enum ObjectType
    {
        RepObject = 0,
        Branch = 1,
        Item = 2,
        Revision = 3,
        ChildItem = 4,
        Marker = 8,
        Link = 9,
        LinkRealization = 10,
        Attribute = 11,
        AttributeRealization = 14,
        ChangeSet = 15,
        MoveRealization = 16,
        Repository = 17,
        Review = 18,
        ReviewComment = 19,
        SecuredPath = 20,
        Unknown = 100,
    };

    /// <summary>
    /// Each Decrypt overload takes its input from a BinaryReader or a byte array, a length and an
    /// encryption value from EnumCompressionType such as Aes128, writes into a caller-supplied
    /// buffer and returns an int. Buffers come from GetDecryptionBuffer, and
    /// ReleaseDecryptionBuffer takes one back.
    /// </summary>
    public interface IDataDecryptor
    {
        int Decrypt(BinaryReader reader, int size, EnumCompressionType encryption, byte[] decryptedDataBuffer);
        int Decrypt(byte[] data, int dataLen, EnumCompressionType encryption, byte[] decryptedDataBuffer);
        byte[] GetDecryptionBuffer(int size);
        void ReleaseDecryptionBuffer(byte[] buffer);
    }

    /// <summary>
    /// One Encrypt overload writes into a caller buffer and returns an int, the other writes to a
    /// PlasticBinaryWriter; EncryptionType gives the EnumCompressionType value of the
    /// implementation, and buffers pair with GetEncryptionBuffer and ReleaseEncryptionBuffer.
    /// </summary>
    public interface IDataEncryptor
    {
        int Encrypt(byte[] data, int dataSize, byte[] encryptionBuffer);
        void Encrypt(byte[] data, int dataSize, Codice.CM.Common.Serialization.PlasticBinaryWriter writer);
        EnumCompressionType EncryptionType { get; }
        byte[] GetEncryptionBuffer(int dataSize);
        void ReleaseEncryptionBuffer(byte[] buffer);
    }

    /// <summary>
    /// None is 0, so default(OrderType) is None.
    /// </summary>
    public enum OrderType : byte
    {
        None = 0,
        Asc = 1,
        Desc = 2
    }

    /// <summary>
    /// Bits combine: Recursive | OnlyDirectories is 3, and None is 0.
    /// </summary>
    [Flags]
    public enum TreeOptions : int
    {
        None = 0,
        Recursive = 1,
        OnlyDirectories = 2,
        DontAllowPrune = 4
    }

    [Flags]
    public enum ListLockOptions : byte
    {
        /// <summary>
        /// All is 0, so it is the absence of OnlyLocked rather than a bit of its own, and
        /// HasFlag(All) is true for every value.
        /// </summary>
        All = 0,
        OnlyLocked = 1
    }

    [Flags]
    public enum FetchOptions : byte
    {
        /// <summary>
        /// Independent bits, so FetchAcls | Hydrate is 5.
        /// </summary>
        None = 0,
        FetchAcls = 1,
        NoData = 2,
        Hydrate = 4
    }

    /// <summary>
    /// Bits are not declared in order: GetOnlyCommonAncestor takes bit 8 and CreateShelve bit 24,
    /// and bits 3, 9 to 11, 14 to 20 and 28 to 31 have no member. Recursive, Weight and Manual use
    /// bits 0 to 2 and Merge through Interval bits 4 to 7 in the same uint, so Recursive |
    /// Cherrypick | Interval is 1 + 32 + 128 = 161. With no None member, an empty set is 0 cast to
    /// MergeOptions.
    /// </summary>
    [Flags]
    public enum MergeOptions : uint
    {
        Recursive       = 1u << 0,
        Weight          = 1u << 1,
        Manual          = 1u << 2,
        Merge           = 1u << 4,
        Cherrypick      = 1u << 5,
        Subtractive     = 1u << 6,
        Interval        = 1u << 7,
        KeepSource      = 1u << 12,
        KeepDestination = 1u << 13,
        Forced          = 1u << 21,
        UseSecuredTrees = 1u << 22,
        StartingMerge   = 1u << 23,
        EnsureNoDstChanges = 1u << 25,
        GetOnlyCommonAncestor = 1u << 8,
        CreateShelve    = 1u << 24,
        SolveConflictsInServer = 1u << 26,
        SkipMergeRulesCheck = 1u << 27
    }

    /// <summary>
    /// Numbered by position from 0 to 7, so default(MergeResultStatus) is AncestorCalculated.
    /// </summary>
    public enum MergeResultStatus
    {
        AncestorCalculated,
        AncestorNotFound,
        MergeNotNeeded,
        AlreadySubtracted,
        MergeNotNeededAlreadyConnected,
        NotConnected,
        InvalidInterval,
        MergeToResultMergeNeeded
    }

    /// <summary>
    /// Enterprise is 0, so an unset Edition reads as Enterprise.
    /// </summary>
    public enum Edition : int
    {
        Enterprise,
        Team,
        Cloud,
        Dvcs,
        Free
    }

    /// <summary>
    /// Each member carries a System.ComponentModel DescriptionAttribute with readable text, which
    /// code can read through reflection; the numbers are explicit from 0 to 2.
    /// </summary>
    public enum EnumLicenseType
    {
        [Description("Unlimited")]
        eltUnlimited = 0,

        [Description("Limited by days")]
        eltLimitedDays = 1,

        [Description("Limited by date")]
        eltLimitedDate = 2
    }

    /// <summary>
    /// Each member is one bit from 1 to 1 &lt;&lt; 30, written as decimals or shifts. 1 &lt;&lt; 27
    /// has no member, and bit 31, the int sign bit, is unused. NO_PERMISSIONS is 0, so
    /// HasFlag(NO_PERMISSIONS) is true for any value.
    /// </summary>
    [Flags]
    public enum Permissions : int
    {
        NO_PERMISSIONS = 0,

        chgperm = 1,
        view = 2,
        rm = 4,
        read = 8,
        chgowner = 16,
        rename = 32,
        mkrepository = 64,
        change = 128,
        add = 256,
        mktoplevelbranch = 512,
        mktrigger = 1024,
        rmchangeset = 2048,
        mkattr = 4096,
        mklabel = 8192,
        replicateread = 16384,
        rmrepository = 32768,
        replicatewrite = 65536,
        move = 1 << 17,
        rmtrigger = 262144,
        rmattr = 524288,
        rmlabel = 1048576,
        ci = 1 << 21,
        applylabel = 1 << 22,
        mergefrom = 1 << 23,
        mkchildbranch = 1 << 24,
        advancedquery = 1 << 25,
        applyattr = 1 << 26,
        changecomment = 1 << 28,
        configlocks = 1 << 29,
        purge = 1 << 30,
        
        /// <summary>
        /// A literal rather than an OR of the members, so adding a permission bit above does not
        /// add it here.
        /// </summary>
        ALL_PERMISSIONS = 905969663,
    };

    /// <summary>
    /// Explicit byte values 0 to 14 with no gaps; NotClassified is the default.
    /// </summary>
    public enum MergeCandidateStatus : byte
    {
        NotClassified = 0,
        NotLoaded = 1,
        SameRevision = 2,
        ConnectedRevision = 3,
        NotConnectedRevision = 4,
        AlreadySubtracted = 5,
        CopyMerge = 6,
        Merge = 7,
        SourceChanged = 8,
        DestinationChanged = 9,
        BothChanged = 10,
        NoneChanged = 11,
        CalculateConnected = 12,
        CalculateConnectedSameRevision = 13,
        CalculateCopyMerge = 14,
    };

    /// <summary>
    /// All is (1 &lt;&lt; 6) - 1 = 63, the OR of the six single-bit members from Copied 1 to Added
    /// 32; a seventh bit would fall outside All unless the shift grows.
    /// </summary>
    [Serializable]
    [Flags]
    public enum MergeChangeType : short
    {
        None = 0,
        Copied = 1 << 0,
        Replaced = 1 << 1,
        Merged = 1 << 2,
        Moved = 1 << 3,
        Deleted = 1 << 4,
        Added = 1 << 5,
        All = (1 << 6) - 1,
    };

    /// <summary>
    /// Bits combine, so both options together are 3.
    /// </summary>
    [Flags]
    public enum CloakedOptions : byte
    {
        None = 0,
        WkCloakedRulesFromClient = 1,
        CaseInsensitiveMatching = 1 << 1
    }

    /// <summary>
    /// UnlimitedUsers is Apm | 16 = 24, so setting it also sets Apm, and HasFlag(UnlimitedUsers)
    /// needs both bits: a value holding only Apm (8) does not pass.
    /// </summary>
    [Flags]
    public enum Features : long
    {
        None = 0,
        Unity3D = 1 << 0,
        PlasticTube = 1 << 1,
        Floating = 1 << 2,
        Apm = 1 << 3,

        UnlimitedUsers = Apm | (1 << 4)
    };

    /// <summary>
    /// No zero member; Read | Write | Delete is 7.
    /// </summary>
    [Flags]
    public enum CloudStorageAccessModes : byte
    {
        Read = 1 << 0,
        Write = 1 << 1,
        Delete = 1 << 2
    }

    /// <summary>
    /// Uploaded 0, Downloaded 1 and Deleted 2 by position.
    /// </summary>
    public enum TransferType: int
    {
        Uploaded,
        Downloaded,
        Deleted
    }

    /// <summary>
    /// Values are explicit and not in source order: LDAPWorkingMode is 2 and ADWorkingMode 4,
    /// though AD is listed first. 0 to 8 are all taken, so the next free value is 9.
    /// </summary>
    public enum SEIDWorkingMode : byte
    {
        NameWorkingMode   = 0,
        NameIDWorkingMode = 1,
        ADWorkingMode     = 4,
        LDAPWorkingMode   = 2,
        ManualWorkingMode = 3,
        UPWorkingMode     = 5,
        TubeWorkingMode   = 6,
        SSOWorkingMode    = 7,
        OIDCWorkingMode   = 8
    }

    /// <summary>
    /// GetServerId maps one server string to a Guid, IsSameServer checks one string and
    /// AreSameServer compares two; how the strings are matched is left to the implementation.
    /// </summary>
    public interface IIsSameServer
    {
        Guid GetServerId(string server);

        bool IsSameServer(string server);

        bool AreSameServer(string serverA, string serverB);
    } // IIsSameServer

    public interface IGetDefaultServer
    {
        string GetDefaultServer();
    } // IGetDefaultServer

    /// <summary>
    /// None is 0, then each operation by position up to WorkspaceTree at 18.
    /// </summary>
    public enum LockingOperationType
    {
        None,
        Add,
        ApplyLocalChanges,
        Checkin,
        Checkout,
        Copy,
        Delete,
        IncomingChanges,
        Merge,
        Move,
        Rebase,
        Revert,
        SetSelector,
        Status,
        Test,
        Undelete,
        Undo,
        Update,
        WorkspaceTree,
    };

    /// <summary>
    /// Explicit byte values 0 to 5; UnlockLegacy is the default.
    /// </summary>
    public enum EditLockType : byte
    {
        UnlockLegacy = 0,
        Checkin = 1,
        Undo = 2,
        UpdateLockedRevision = 3,
        Release = 4,
        Remove = 5
    };

    [Flags]
    public enum LockOptions : byte
    {
        None = 0x00,
        CustomCreation = 0x01
    };

    /// <summary>
    /// UnderReview is 0, so default(CodeReviewStatus) is UnderReview.
    /// </summary>
    public enum CodeReviewStatus : byte
    {
        UnderReview,
        Reviewed,
        ReworkRequired
    }

    /// <summary>
    /// Serializable byte enum numbered by position from Comment 0 to Discarded 6.
    /// </summary>
    [Serializable]
    public enum CodeReviewCommentType : byte
    {
        Comment,
        Change,
        Question,
        Conversation,
        Timeline,
        Script,
        Discarded
    }

    public enum EnumCodeReviewEntryType
    {
        OnlyLeft,
        OnlyRight,
        Equals,
        Different
    }
}

namespace Codice.CM.Common.Sync
{
    public static class SyncConstants
    {
        /// <summary>
        /// A const is copied into each referencing assembly when that assembly compiles, so
        /// changing this string needs those assemblies rebuilt.
        /// </summary>
        public const string GitSyncAttributeName = "git-repo-sync";
    }
}
