/*
 * Translates method identifiers between the PlasticMethodsVersion0 enumeration and the
 * PlasticMethods enumeration, in both directions, using the Try pattern. TryFromVersion0 and
 * TryToVersion0 are each one switch. Each switch pairs every listed member with the same-named
 * member of the other enum, writes it to the out parameter and returns true. Any value without a
 * case, including an integer cast to the enum that matches no listed member, takes the default
 * branch, which writes Unknow and returns false. Matching is by case label, so the result never
 * depends on the two enums numbering their members alike. There is no shared state, so the methods
 * can be called in any order.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Holds no fields, so both conversions depend only on their argument. The same input always
    /// gives the same out value and the same return value, and nothing needs setting up before the
    /// first call. The two methods undo each other over the members they both list, so a value
    /// converted one way and then back ends where it started.
    /// </summary>
    public static class ConvertPlasticMethods
    {
        /// <summary>
        /// Converts a PlasticMethodsVersion0 value into the matching PlasticMethods value. On
        /// success, method holds the member with the same name and the result is true. On failure,
        /// method holds PlasticMethods.Unknow and the result is false. The out parameter is written
        /// on every path, so it can be read after a false result, but only the bool says whether it
        /// is a real mapping.
        /// </summary>
        public static bool TryFromVersion0(PlasticMethodsVersion0 methodV0, out PlasticMethods method)
        {
            // Each label is a compile-time constant, and C# rejects two labels with the same value
            // in one switch. That this compiles therefore shows every member listed below has its
            // own distinct underlying value in PlasticMethodsVersion0. Matching compares values,
            // not names.
            switch(methodV0)
            {
                // This case shows the shape every later case repeats: assign the same-named
                // PlasticMethods member to the out parameter, then return true. The return after
                // each assignment is required because C# does not let control fall through from
                // one case section into the next.
                case PlasticMethodsVersion0.ChangeInCallContext:
                    method = PlasticMethods.ChangeInCallContext;
                    return true;
                // InternalUnknownYet is an ordinary member here and converts with true; it is not
                // the failure marker. In this method only the default branch produces Unknow, so a
                // failed conversion must be detected through the returned bool or by comparing
                // against Unknow.
                case PlasticMethodsVersion0.InternalUnknownYet:
                    method = PlasticMethods.InternalUnknownYet;
                    return true;
                // Internal and InternalReadOnly are two separate members with two separate cases.
                // Neither is derived from the other, so each pair has to be kept in step in both
                // methods on its own.
                case PlasticMethodsVersion0.Internal:
                    method = PlasticMethods.Internal;
                    return true;
                case PlasticMethodsVersion0.InternalReadOnly:
                    method = PlasticMethods.InternalReadOnly;
                    return true;
                // The relative order of the cases has no effect on the result. A C# switch on
                // constants picks the one label equal to the input, so cases can be regrouped
                // without changing behaviour as long as each label keeps its own target.
                case PlasticMethodsVersion0.CheckRepositoryExists:
                    method = PlasticMethods.CheckRepositoryExists;
                    return true;
                case PlasticMethodsVersion0.CreateRepository:
                    method = PlasticMethods.CreateRepository;
                    return true;
                // Members whose names differ only by a suffix, such as CreateRepository and
                // CreateRepositoryWithGuid, are distinct values, and each maps to its own twin.
                // Exchanging the two right-hand sides would still compile, because both are valid
                // members of the target enum, and would quietly turn one request into the other.
                case PlasticMethodsVersion0.CreateRepositoryWithGuid:
                    method = PlasticMethods.CreateRepositoryWithGuid;
                    return true;
                // Worked example: passing PlasticMethodsVersion0.AddRepository selects this label
                // alone, writes PlasticMethods.AddRepository into method and returns true. The
                // method then exits without looking at any later case.
                case PlasticMethodsVersion0.AddRepository:
                    method = PlasticMethods.AddRepository;
                    return true;
                case PlasticMethodsVersion0.DeleteRepository:
                    method = PlasticMethods.DeleteRepository;
                    return true;
                case PlasticMethodsVersion0.RenameRepository:
                    method = PlasticMethods.RenameRepository;
                    return true;
                case PlasticMethodsVersion0.GetRepositoryList:
                    method = PlasticMethods.GetRepositoryList;
                    return true;
                // GetRepositoryInfoByRepId and GetRepositoryInfoByName sit side by side as
                // separate constants. Each must target the member with the identical name, because
                // the compiler accepts any PlasticMethods member on the right-hand side and cannot
                // catch a crossed pair.
                case PlasticMethodsVersion0.GetRepositoryInfoByRepId:
                    method = PlasticMethods.GetRepositoryInfoByRepId;
                    return true;
                case PlasticMethodsVersion0.GetRepositoryInfoByName:
                    method = PlasticMethods.GetRepositoryInfoByName;
                    return true;
                // The cases are arranged in the same sequence as in TryToVersion0 below, so the
                // two switches can be compared line against line. Adding a member means adding one
                // case at the matching position in each method.
                case PlasticMethodsVersion0.RepCommitTransaction:
                    method = PlasticMethods.RepCommitTransaction;
                    return true;
                case PlasticMethodsVersion0.RepRollbackTransaction:
                    method = PlasticMethods.RepRollbackTransaction;
                    return true;
                case PlasticMethodsVersion0.GetRepositoryServerInfo:
                    method = PlasticMethods.GetRepositoryServerInfo;
                    return true;
                case PlasticMethodsVersion0.CheckRepositoryServerDB:
                    method = PlasticMethods.CheckRepositoryServerDB;
                    return true;
                case PlasticMethodsVersion0.CheckRepositoryDB:
                    method = PlasticMethods.CheckRepositoryDB;
                    return true;
                // CheckConnection and CheckConnectionToRepository are separate members. A value
                // for one never satisfies the other's label, since the switch tests equality of
                // whole values and not any shared part of the name.
                case PlasticMethodsVersion0.CheckConnection:
                    method = PlasticMethods.CheckConnection;
                    return true;
                case PlasticMethodsVersion0.GetWorkingMode:
                    method = PlasticMethods.GetWorkingMode;
                    return true;
                case PlasticMethodsVersion0.CheckConnectionToRepository:
                    method = PlasticMethods.CheckConnectionToRepository;
                    return true;
                // CreateBranch and CreateBranchWithUtcTicks each map to their own twin. Worked
                // example: PlasticMethodsVersion0.CreateBranchWithUtcTicks lands on the second
                // label below, so method becomes PlasticMethods.CreateBranchWithUtcTicks, not
                // PlasticMethods.CreateBranch.
                case PlasticMethodsVersion0.CreateBranch:
                    method = PlasticMethods.CreateBranch;
                    return true;
                case PlasticMethodsVersion0.CreateBranchWithUtcTicks:
                    method = PlasticMethods.CreateBranchWithUtcTicks;
                    return true;
                case PlasticMethodsVersion0.CheckBranchExists:
                    method = PlasticMethods.CheckBranchExists;
                    return true;
                case PlasticMethodsVersion0.DeleteBranch:
                    method = PlasticMethods.DeleteBranch;
                    return true;
                case PlasticMethodsVersion0.RenameBranch:
                    method = PlasticMethods.RenameBranch;
                    return true;
                // The branch-info cases that follow differ only in their suffixes. If one of them
                // were missing, a caller passing it would reach default and get Unknow with false,
                // while its neighbours would still convert. A gap therefore shows up only for that
                // one member.
                case PlasticMethodsVersion0.GetBranchInfoByGuid:
                    method = PlasticMethods.GetBranchInfoByGuid;
                    return true;
                case PlasticMethodsVersion0.GetBranchInfoById:
                    method = PlasticMethods.GetBranchInfoById;
                    return true;
                case PlasticMethodsVersion0.GetBranchInfos:
                    method = PlasticMethods.GetBranchInfos;
                    return true;
                case PlasticMethodsVersion0.GetBranchInfoByName:
                    method = PlasticMethods.GetBranchInfoByName;
                    return true;
                case PlasticMethodsVersion0.GetBranchList:
                    method = PlasticMethods.GetBranchList;
                    return true;
                case PlasticMethodsVersion0.GetMainBranch:
                    method = PlasticMethods.GetMainBranch;
                    return true;
                // UpdateBranchHead and IsBranchEmpty convert like every other member. Nothing in
                // this method treats any member specially, so the conversion carries nothing but
                // the member pairing.
                case PlasticMethodsVersion0.UpdateBranchHead:
                    method = PlasticMethods.UpdateBranchHead;
                    return true;
                case PlasticMethodsVersion0.IsBranchEmpty:
                    method = PlasticMethods.IsBranchEmpty;
                    return true;
                // The trigger cases below form a block of seven pairs. Worked example:
                // PlasticMethodsVersion0.GetFullTriggerList matches its own label, not the label
                // of GetTriggerList, and produces PlasticMethods.GetFullTriggerList with true.
                case PlasticMethodsVersion0.CreateTrigger:
                    method = PlasticMethods.CreateTrigger;
                    return true;
                case PlasticMethodsVersion0.DeleteTrigger:
                    method = PlasticMethods.DeleteTrigger;
                    return true;
                case PlasticMethodsVersion0.UpdateTrigger:
                    method = PlasticMethods.UpdateTrigger;
                    return true;
                case PlasticMethodsVersion0.GetTrigger:
                    method = PlasticMethods.GetTrigger;
                    return true;
                case PlasticMethodsVersion0.GetTriggerList:
                    method = PlasticMethods.GetTriggerList;
                    return true;
                case PlasticMethodsVersion0.GetFullTriggerList:
                    method = PlasticMethods.GetFullTriggerList;
                    return true;
                case PlasticMethodsVersion0.ExecuteAfterTrigger:
                    method = PlasticMethods.ExecuteAfterTrigger;
                    return true;
                // The three link cases map one to one. Every right-hand side must name a member
                // that exists in PlasticMethods or the file does not compile, so each assignment
                // here also proves its target member exists.
                case PlasticMethodsVersion0.GetLinkInfo:
                    method = PlasticMethods.GetLinkInfo;
                    return true;
                case PlasticMethodsVersion0.GetLinkInfoByName:
                    method = PlasticMethods.GetLinkInfoByName;
                    return true;
                case PlasticMethodsVersion0.GetLinkList:
                    method = PlasticMethods.GetLinkList;
                    return true;
                // The attribute cases that follow span ten pairs. Worked example:
                // PlasticMethodsVersion0.DeleteAttributeFromObject gives
                // PlasticMethods.DeleteAttributeFromObject and true, and is unaffected by the
                // neighbouring DeleteAttribute label.
                case PlasticMethodsVersion0.CreateAttribute:
                    method = PlasticMethods.CreateAttribute;
                    return true;
                case PlasticMethodsVersion0.DeleteAttribute:
                    method = PlasticMethods.DeleteAttribute;
                    return true;
                case PlasticMethodsVersion0.RenameAttribute:
                    method = PlasticMethods.RenameAttribute;
                    return true;
                case PlasticMethodsVersion0.AddAttributesToObjects:
                    method = PlasticMethods.AddAttributesToObjects;
                    return true;
                case PlasticMethodsVersion0.DeleteAttributeFromObject:
                    method = PlasticMethods.DeleteAttributeFromObject;
                    return true;
                case PlasticMethodsVersion0.GetAttributeInfo:
                    method = PlasticMethods.GetAttributeInfo;
                    return true;
                case PlasticMethodsVersion0.GetAttributeInfoByName:
                    method = PlasticMethods.GetAttributeInfoByName;
                    return true;
                // GetAttributeRealizationForObjects and GetAttributeRealizationForObjectsByAttName
                // share a long common prefix. The switch needs the whole value to match, so the
                // shorter name is never chosen for the longer one, or the reverse.
                case PlasticMethodsVersion0.GetAttributeRealizationForObjects:
                    method = PlasticMethods.GetAttributeRealizationForObjects;
                    return true;
                case PlasticMethodsVersion0.GetAttributeRealizationForObjectsByAttName:
                    method = PlasticMethods.GetAttributeRealizationForObjectsByAttName;
                    return true;
                case PlasticMethodsVersion0.GetValuesForAttribute:
                    method = PlasticMethods.GetValuesForAttribute;
                    return true;
                // GetServerInstanceId and GetUtcTimestamp are converted without any call out of
                // this method. The method only swaps one enum value for another and does no I/O.
                case PlasticMethodsVersion0.GetServerInstanceId:
                    method = PlasticMethods.GetServerInstanceId;
                    return true;
                case PlasticMethodsVersion0.GetUtcTimestamp:
                    method = PlasticMethods.GetUtcTimestamp;
                    return true;
                // Worked example: PlasticMethodsVersion0.NetworkBenchmarkDownload gives
                // PlasticMethods.NetworkBenchmarkDownload and true. The upload case right after it
                // is a separate label with its own target.
                case PlasticMethodsVersion0.NetworkBenchmarkDownload:
                    method = PlasticMethods.NetworkBenchmarkDownload;
                    return true;
                case PlasticMethodsVersion0.NetworkBenchmarckUpload:
                    method = PlasticMethods.NetworkBenchmarckUpload;
                    return true;
                case PlasticMethodsVersion0.GetLiceseData:
                    method = PlasticMethods.GetLiceseData;
                    return true;
                case PlasticMethodsVersion0.UpdateLicense:
                    method = PlasticMethods.UpdateLicense;
                    return true;
                // ConnectToPlasticTube through IsConnectedToPlasticTube are five adjacent cases,
                // but SetTubeConfiguration sits two cases further on, after SetServerEncryption.
                // Order does not matter to matching, but a search for one of these names should
                // scan the whole switch.
                case PlasticMethodsVersion0.ConnectToPlasticTube:
                    method = PlasticMethods.ConnectToPlasticTube;
                    return true;
                case PlasticMethodsVersion0.GetTubeUser:
                    method = PlasticMethods.GetTubeUser;
                    return true;
                case PlasticMethodsVersion0.DisconnectFromPlasticTube:
                    method = PlasticMethods.DisconnectFromPlasticTube;
                    return true;
                case PlasticMethodsVersion0.GetTubeConfiguration:
                    method = PlasticMethods.GetTubeConfiguration;
                    return true;
                case PlasticMethodsVersion0.IsConnectedToPlasticTube:
                    method = PlasticMethods.IsConnectedToPlasticTube;
                    return true;
                // SetServerEncryption here and FwdSetServerEncryption near the end are different
                // members of both enums and are mapped by different cases. Converting one never
                // yields the other.
                case PlasticMethodsVersion0.SetServerEncryption:
                    method = PlasticMethods.SetServerEncryption;
                    return true;
                case PlasticMethodsVersion0.SetTubeConfiguration:
                    method = PlasticMethods.SetTubeConfiguration;
                    return true;
                // InstallServerCertificate and FwdInstallServerCertificate likewise have separate
                // cases; the Fwd form is in the group near the end of the switch.
                case PlasticMethodsVersion0.InstallServerCertificate:
                    method = PlasticMethods.InstallServerCertificate;
                    return true;
                case PlasticMethodsVersion0.NotifyCloudTransferredSize:
                    method = PlasticMethods.NotifyCloudTransferredSize;
                    return true;
                // ExecuteAdminCommand converts like any other member. This method examines nothing
                // beyond the enum value itself.
                case PlasticMethodsVersion0.ExecuteAdminCommand:
                    method = PlasticMethods.ExecuteAdminCommand;
                    return true;
                case PlasticMethodsVersion0.GetWebadminPortAndProtocol:
                    method = PlasticMethods.GetWebadminPortAndProtocol;
                    return true;
                // The marker cases below are nine pairs, ending at GetMarkerList. Each one is
                // independent, and a missing case affects only its own member.
                case PlasticMethodsVersion0.CheckMarkerExists:
                    method = PlasticMethods.CheckMarkerExists;
                    return true;
                case PlasticMethodsVersion0.CreateMarker:
                    method = PlasticMethods.CreateMarker;
                    return true;
                // The label and target of each case resolve to their own enum's declared member.
                // CreateMarkerWithUtcTimeTicks here and CreateBranchWithUtcTicks above are
                // different names, and a name that does not exist in the enum it is written
                // against is a compile error, not a silent wrong mapping.
                case PlasticMethodsVersion0.CreateMarkerWithUtcTimeTicks:
                    method = PlasticMethods.CreateMarkerWithUtcTimeTicks;
                    return true;
                case PlasticMethodsVersion0.DeleteMarker:
                    method = PlasticMethods.DeleteMarker;
                    return true;
                case PlasticMethodsVersion0.RenameMarker:
                    method = PlasticMethods.RenameMarker;
                    return true;
                case PlasticMethodsVersion0.MarkChangeset:
                    method = PlasticMethods.MarkChangeset;
                    return true;
                case PlasticMethodsVersion0.GetMarkerInfo:
                    method = PlasticMethods.GetMarkerInfo;
                    return true;
                case PlasticMethodsVersion0.GetMarkerInfoByName:
                    method = PlasticMethods.GetMarkerInfoByName;
                    return true;
                case PlasticMethodsVersion0.GetMarkerList:
                    method = PlasticMethods.GetMarkerList;
                    return true;
                // Unlock and ListLocks are handled here, while GetLockRule, AddLockRule, LockItems
                // and EditLockedItems come much later. Finding all lock-named conversions means
                // checking both places.
                case PlasticMethodsVersion0.Unlock:
                    method = PlasticMethods.Unlock;
                    return true;
                case PlasticMethodsVersion0.ListLocks:
                    method = PlasticMethods.ListLocks;
                    return true;
                // The review and comment cases below are nine pairs. Worked example:
                // PlasticMethodsVersion0.CreateCodeReviewCommentReply selects its own label,
                // distinct from CreateCodeReviewComment, and yields
                // PlasticMethods.CreateCodeReviewCommentReply with true.
                case PlasticMethodsVersion0.CreateReview:
                    method = PlasticMethods.CreateReview;
                    return true;
                case PlasticMethodsVersion0.DeleteReview:
                    method = PlasticMethods.DeleteReview;
                    return true;
                case PlasticMethodsVersion0.EditReview:
                    method = PlasticMethods.EditReview;
                    return true;
                case PlasticMethodsVersion0.CreateComment:
                    method = PlasticMethods.CreateComment;
                    return true;
                case PlasticMethodsVersion0.DeleteComment:
                    method = PlasticMethods.DeleteComment;
                    return true;
                case PlasticMethodsVersion0.EditComment:
                    method = PlasticMethods.EditComment;
                    return true;
                case PlasticMethodsVersion0.CreateCodeReviewComment:
                    method = PlasticMethods.CreateCodeReviewComment;
                    return true;
                case PlasticMethodsVersion0.CreateCodeReviewCommentReply:
                    method = PlasticMethods.CreateCodeReviewCommentReply;
                    return true;
                case PlasticMethodsVersion0.SetCodeReviewCommentAppliedInChangeset:
                    method = PlasticMethods.SetCodeReviewCommentAppliedInChangeset;
                    return true;
                // GetRevisionInfo and GetRevisionsInfo differ by one letter. They are two values
                // with two cases, and each must stay paired with its exact twin, because swapping
                // the targets would compile and send each request as the other.
                case PlasticMethodsVersion0.GetRevisionInfo:
                    method = PlasticMethods.GetRevisionInfo;
                    return true;
                case PlasticMethodsVersion0.GetRevisionsInfo:
                    method = PlasticMethods.GetRevisionsInfo;
                    return true;
                // The same single-versus-plural pattern repeats for GetObjectData and
                // GetObjectsData, and for SetObjectData and SetObjectsData. Four separate cases
                // cover the four members.
                case PlasticMethodsVersion0.GetObjectData:
                    method = PlasticMethods.GetObjectData;
                    return true;
                case PlasticMethodsVersion0.GetObjectsData:
                    method = PlasticMethods.GetObjectsData;
                    return true;
                case PlasticMethodsVersion0.SetObjectData:
                    method = PlasticMethods.SetObjectData;
                    return true;
                case PlasticMethodsVersion0.SetObjectsData:
                    method = PlasticMethods.SetObjectsData;
                    return true;
                case PlasticMethodsVersion0.RemoveFilesData:
                    method = PlasticMethods.RemoveFilesData;
                    return true;
                case PlasticMethodsVersion0.GetRevisionChildren:
                    method = PlasticMethods.GetRevisionChildren;
                    return true;
                // TryCheckIn, CheckIn and CheckInChangedTree are three independent members. The
                // Try in the first name has nothing to do with this method's own Try pattern,
                // which is expressed only by the bool return.
                case PlasticMethodsVersion0.TryCheckIn:
                    method = PlasticMethods.TryCheckIn;
                    return true;
                case PlasticMethodsVersion0.CheckIn:
                    method = PlasticMethods.CheckIn;
                    return true;
                case PlasticMethodsVersion0.CheckInChangedTree:
                    method = PlasticMethods.CheckInChangedTree;
                    return true;
                // Worked example: PlasticMethodsVersion0.GetRevisionTree gives
                // PlasticMethods.GetRevisionTree. GetRevisionHistory, just above it, is never used
                // as a fallback for it, since a switch has no nearest-match behaviour.
                case PlasticMethodsVersion0.GetRevisionHistory:
                    method = PlasticMethods.GetRevisionHistory;
                    return true;
                case PlasticMethodsVersion0.GetRevisionTree:
                    method = PlasticMethods.GetRevisionTree;
                    return true;
                case PlasticMethodsVersion0.GetItemInfo:
                    method = PlasticMethods.GetItemInfo;
                    return true;
                case PlasticMethodsVersion0.GetLastItemNames:
                    method = PlasticMethods.GetLastItemNames;
                    return true;
                case PlasticMethodsVersion0.ChangeRevisionType:
                    method = PlasticMethods.ChangeRevisionType;
                    return true;
                case PlasticMethodsVersion0.GetBranchExplorer:
                    method = PlasticMethods.GetBranchExplorer;
                    return true;
                // ExecuteSimpleQuery, ExecuteSimpleQueries and ExecuteQuery are matched by value
                // alone. The method does not look at any query, only at which of these members was
                // passed.
                case PlasticMethodsVersion0.ExecuteSimpleQuery:
                    method = PlasticMethods.ExecuteSimpleQuery;
                    return true;
                case PlasticMethodsVersion0.ExecuteSimpleQueries:
                    method = PlasticMethods.ExecuteSimpleQueries;
                    return true;
                case PlasticMethodsVersion0.ExecuteQuery:
                    method = PlasticMethods.ExecuteQuery;
                    return true;
                // ResolveRevSpec and UpdateObject convert unchanged. The conversion keeps no
                // record of which method was last seen, so calls in any order give the same
                // results.
                case PlasticMethodsVersion0.ResolveRevSpec:
                    method = PlasticMethods.ResolveRevSpec;
                    return true;
                case PlasticMethodsVersion0.UpdateObject:
                    method = PlasticMethods.UpdateObject;
                    return true;
                // The ByNumber and ByGuid changeset-info cases appear here in single and plural
                // forms. GetChangesetsInfoByGuid, the fourth of that set, sits further down, which
                // does not affect matching.
                case PlasticMethodsVersion0.GetChangesetInfoByNumber:
                    method = PlasticMethods.GetChangesetInfoByNumber;
                    return true;
                case PlasticMethodsVersion0.GetChangesetsInfoByNumber:
                    method = PlasticMethods.GetChangesetsInfoByNumber;
                    return true;
                case PlasticMethodsVersion0.GetChangesetInfoByGuid:
                    method = PlasticMethods.GetChangesetInfoByGuid;
                    return true;
                // CalculateMerge and MergeTo are distinct. No case in either switch stacks two
                // labels on one body, so every accepted input has exactly one target of its own.
                case PlasticMethodsVersion0.CalculateMerge:
                    method = PlasticMethods.CalculateMerge;
                    return true;
                case PlasticMethodsVersion0.MergeTo:
                    method = PlasticMethods.MergeTo;
                    return true;
                // The three annotate cases each have their own target.
                // GetAnnotateGraphForBranchDifferences and GetAnnotateGraphForChangesetDifferences
                // differ only in the middle word and must not be crossed.
                case PlasticMethodsVersion0.GetAnnotate:
                    method = PlasticMethods.GetAnnotate;
                    return true;
                case PlasticMethodsVersion0.GetAnnotateGraphForBranchDifferences:
                    method = PlasticMethods.GetAnnotateGraphForBranchDifferences;
                    return true;
                case PlasticMethodsVersion0.GetAnnotateGraphForChangesetDifferences:
                    method = PlasticMethods.GetAnnotateGraphForChangesetDifferences;
                    return true;
                // ArchiveData and UnarchiveData have opposite names, but each maps only to the
                // member with its identical name. An input of UnarchiveData yields
                // PlasticMethods.UnarchiveData and true.
                case PlasticMethodsVersion0.ArchiveData:
                    method = PlasticMethods.ArchiveData;
                    return true;
                case PlasticMethodsVersion0.UnarchiveData:
                    method = PlasticMethods.UnarchiveData;
                    return true;
                // The four cases from GetFirstChangesetOnBranch to GetNewestChangesetForRepository
                // are independent pairs. There is no range check anywhere, so a member is accepted
                // only because it has an explicit label, not because it lies between two bounds.
                case PlasticMethodsVersion0.GetFirstChangesetOnBranch:
                    method = PlasticMethods.GetFirstChangesetOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetParentChangesetForBranch:
                    method = PlasticMethods.GetParentChangesetForBranch;
                    return true;
                case PlasticMethodsVersion0.GetLastChangesetOnBranch:
                    method = PlasticMethods.GetLastChangesetOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetNewestChangesetForRepository:
                    method = PlasticMethods.GetNewestChangesetForRepository;
                    return true;
                // The eight changeset-tree cases that start here put cloaked and plain variants
                // side by side. Worked example: PlasticMethodsVersion0.GetChangesetCloakedTree
                // yields PlasticMethods.GetChangesetCloakedTree, never the plain GetChangesetTree.
                case PlasticMethodsVersion0.GetChangesetTree:
                    method = PlasticMethods.GetChangesetTree;
                    return true;
                case PlasticMethodsVersion0.GetChangesetCloakedTree:
                    method = PlasticMethods.GetChangesetCloakedTree;
                    return true;
                case PlasticMethodsVersion0.GetLastChangesetTreeOnBranch:
                    method = PlasticMethods.GetLastChangesetTreeOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetLastChangesetCloakedTreeOnBranch:
                    method = PlasticMethods.GetLastChangesetCloakedTreeOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetChangesetTreeForRevision:
                    method = PlasticMethods.GetChangesetTreeForRevision;
                    return true;
                case PlasticMethodsVersion0.GetChangesetTreeForRevisionByRevSpec:
                    method = PlasticMethods.GetChangesetTreeForRevisionByRevSpec;
                    return true;
                case PlasticMethodsVersion0.GetChangesetCloakedTreeForRevisionByRevSpec:
                    method = PlasticMethods.GetChangesetCloakedTreeForRevisionByRevSpec;
                    return true;
                case PlasticMethodsVersion0.GetPartialChangesetTree:
                    method = PlasticMethods.GetPartialChangesetTree;
                    return true;
                // GetNewRepositoryIds converts like the rest. The method returns only an enum
                // value and produces no identifiers itself.
                case PlasticMethodsVersion0.GetNewRepositoryIds:
                    method = PlasticMethods.GetNewRepositoryIds;
                    return true;
                // Diff, DiffWithChanges and SubtreeDiff are three constants with three cases. A
                // further member added to PlasticMethodsVersion0 without a case here would reach
                // default and return false.
                case PlasticMethodsVersion0.Diff:
                    method = PlasticMethods.Diff;
                    return true;
                case PlasticMethodsVersion0.DiffWithChanges:
                    method = PlasticMethods.DiffWithChanges;
                    return true;
                case PlasticMethodsVersion0.SubtreeDiff:
                    method = PlasticMethods.SubtreeDiff;
                    return true;
                // MoveChangeset, DeleteChangeset and ResetRepositoryDateIfEmpty are converted
                // without touching any repository. The condition in the last name is not evaluated
                // here, since the method only selects an enum value.
                case PlasticMethodsVersion0.MoveChangeset:
                    method = PlasticMethods.MoveChangeset;
                    return true;
                case PlasticMethodsVersion0.DeleteChangeset:
                    method = PlasticMethods.DeleteChangeset;
                    return true;
                case PlasticMethodsVersion0.ResetRepositoryDateIfEmpty:
                    method = PlasticMethods.ResetRepositoryDateIfEmpty;
                    return true;
                case PlasticMethodsVersion0.GetChangesetsInfoByGuid:
                    method = PlasticMethods.GetChangesetsInfoByGuid;
                    return true;
                // The cases from here through GetChangesetTreeForVirtualRevision are plain pairs.
                // Worked example: PlasticMethodsVersion0.GetMergeLinks goes to
                // PlasticMethods.GetMergeLinks with a true result.
                case PlasticMethodsVersion0.GetNotMergedHeadsOnBranch:
                    method = PlasticMethods.GetNotMergedHeadsOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetUnlinkedFromBaseChangesets:
                    method = PlasticMethods.GetUnlinkedFromBaseChangesets;
                    return true;
                case PlasticMethodsVersion0.GetMergeLinks:
                    method = PlasticMethods.GetMergeLinks;
                    return true;
                case PlasticMethodsVersion0.GetChangesetTreeForVirtualRevision:
                    method = PlasticMethods.GetChangesetTreeForVirtualRevision;
                    return true;
                // GetObjectGuids here and GetObjectGuid further down are separate members. The
                // plural form is matched here and the singular form much later, in the
                // alphabetical run.
                case PlasticMethodsVersion0.GetObjectGuids:
                    method = PlasticMethods.GetObjectGuids;
                    return true;
                case PlasticMethodsVersion0.GetLockRule:
                    method = PlasticMethods.GetLockRule;
                    return true;
                case PlasticMethodsVersion0.AddLockRule:
                    method = PlasticMethods.AddLockRule;
                    return true;
                case PlasticMethodsVersion0.LockItems:
                    method = PlasticMethods.LockItems;
                    return true;
                case PlasticMethodsVersion0.EditLockedItems:
                    method = PlasticMethods.EditLockedItems;
                    return true;
                case PlasticMethodsVersion0.GetRevisionMerges:
                    method = PlasticMethods.GetRevisionMerges;
                    return true;
                // The three bindings cases mix plural and singular: ListBindingsFiles and
                // DownloadBindingsFiles, then UploadBindingsFile. Each label pairs with the target
                // of identical spelling, so the form of each name is kept across the conversion.
                case PlasticMethodsVersion0.ListBindingsFiles:
                    method = PlasticMethods.ListBindingsFiles;
                    return true;
                case PlasticMethodsVersion0.DownloadBindingsFiles:
                    method = PlasticMethods.DownloadBindingsFiles;
                    return true;
                case PlasticMethodsVersion0.UploadBindingsFile:
                    method = PlasticMethods.UploadBindingsFile;
                    return true;
                // The five purge cases are independent. TryExecutePurge and
                // TryUnregisterPurgeRequest carry a Try prefix, but both convert with a true
                // result like any other listed member; the prefix changes nothing in this switch.
                case PlasticMethodsVersion0.RegisterPurgeRequest:
                    method = PlasticMethods.RegisterPurgeRequest;
                    return true;
                case PlasticMethodsVersion0.GetPurgeReport:
                    method = PlasticMethods.GetPurgeReport;
                    return true;
                case PlasticMethodsVersion0.TryExecutePurge:
                    method = PlasticMethods.TryExecutePurge;
                    return true;
                case PlasticMethodsVersion0.GetPurgeHistory:
                    method = PlasticMethods.GetPurgeHistory;
                    return true;
                case PlasticMethodsVersion0.TryUnregisterPurgeRequest:
                    method = PlasticMethods.TryUnregisterPurgeRequest;
                    return true;
                // The permission, inheritance and owner cases that follow are eight pairs. Worked
                // example: PlasticMethodsVersion0.ReplaceInheritance yields
                // PlasticMethods.ReplaceInheritance and true.
                case PlasticMethodsVersion0.SetPermissions:
                    method = PlasticMethods.SetPermissions;
                    return true;
                case PlasticMethodsVersion0.RemovePermissions:
                    method = PlasticMethods.RemovePermissions;
                    return true;
                case PlasticMethodsVersion0.CalculateAcl:
                    method = PlasticMethods.CalculateAcl;
                    return true;
                case PlasticMethodsVersion0.RemoveInheritance:
                    method = PlasticMethods.RemoveInheritance;
                    return true;
                case PlasticMethodsVersion0.AddInheritance:
                    method = PlasticMethods.AddInheritance;
                    return true;
                case PlasticMethodsVersion0.ReplaceInheritance:
                    method = PlasticMethods.ReplaceInheritance;
                    return true;
                case PlasticMethodsVersion0.SetOwner:
                    method = PlasticMethods.SetOwner;
                    return true;
                case PlasticMethodsVersion0.GetOwner:
                    method = PlasticMethods.GetOwner;
                    return true;
                // The security-member and user cases run through ChangeUserPassword.
                // IsAdministrator sits between ActivateUser and DeactivateUser, which has no
                // effect on matching.
                case PlasticMethodsVersion0.GetSecurityMembers:
                    method = PlasticMethods.GetSecurityMembers;
                    return true;
                case PlasticMethodsVersion0.GetUsers:
                    method = PlasticMethods.GetUsers;
                    return true;
                case PlasticMethodsVersion0.GetGroups:
                    method = PlasticMethods.GetGroups;
                    return true;
                case PlasticMethodsVersion0.GetGroupSecurityMembers:
                    method = PlasticMethods.GetGroupSecurityMembers;
                    return true;
                case PlasticMethodsVersion0.GetSecurityMemberFromName:
                    method = PlasticMethods.GetSecurityMemberFromName;
                    return true;
                case PlasticMethodsVersion0.GetActiveUsers:
                    method = PlasticMethods.GetActiveUsers;
                    return true;
                case PlasticMethodsVersion0.GetInactiveUsers:
                    method = PlasticMethods.GetInactiveUsers;
                    return true;
                // GetMaxUsersNumber yields no number here. The method maps only the member itself.
                case PlasticMethodsVersion0.GetMaxUsersNumber:
                    method = PlasticMethods.GetMaxUsersNumber;
                    return true;
                case PlasticMethodsVersion0.ActivateUser:
                    method = PlasticMethods.ActivateUser;
                    return true;
                case PlasticMethodsVersion0.IsAdministrator:
                    method = PlasticMethods.IsAdministrator;
                    return true;
                case PlasticMethodsVersion0.DeactivateUser:
                    method = PlasticMethods.DeactivateUser;
                    return true;
                case PlasticMethodsVersion0.ChangeUserPassword:
                    method = PlasticMethods.ChangeUserPassword;
                    return true;
                // GetOidcSignInUrl is converted as a bare enum value. No address is built or
                // checked in this method.
                case PlasticMethodsVersion0.GetOidcSignInUrl:
                    method = PlasticMethods.GetOidcSignInUrl;
                    return true;
                // The three Seid cases follow. GetNameFromSeid and GetSeidFromName are mirror
                // names, and each maps to its own twin; exchanging their targets would still
                // compile.
                case PlasticMethodsVersion0.GetSeid:
                    method = PlasticMethods.GetSeid;
                    return true;
                case PlasticMethodsVersion0.GetNameFromSeid:
                    method = PlasticMethods.GetNameFromSeid;
                    return true;
                case PlasticMethodsVersion0.GetSeidFromName:
                    method = PlasticMethods.GetSeidFromName;
                    return true;
                // The six secured-path cases each have their own target. GetSecuredPaths,
                // GetSecuredPath and GetAllSecuredPaths differ only by plural and prefix, so each
                // must be matched to its exact counterpart.
                case PlasticMethodsVersion0.CreateSecuredPath:
                    method = PlasticMethods.CreateSecuredPath;
                    return true;
                case PlasticMethodsVersion0.UpdateSecuredPath:
                    method = PlasticMethods.UpdateSecuredPath;
                    return true;
                case PlasticMethodsVersion0.GetSecuredPaths:
                    method = PlasticMethods.GetSecuredPaths;
                    return true;
                case PlasticMethodsVersion0.GetSecuredPath:
                    method = PlasticMethods.GetSecuredPath;
                    return true;
                case PlasticMethodsVersion0.DeleteSecuredPath:
                    method = PlasticMethods.DeleteSecuredPath;
                    return true;
                case PlasticMethodsVersion0.GetAllSecuredPaths:
                    method = PlasticMethods.GetAllSecuredPaths;
                    return true;
                // GetObjectsDataFromCacheHandler is a separate member from GetObjectsData above,
                // and has its own case.
                case PlasticMethodsVersion0.GetObjectsDataFromCacheHandler:
                    method = PlasticMethods.GetObjectsDataFromCacheHandler;
                    return true;
                // From Cancel down to StartPush the cases are listed in alphabetical order of
                // their names, unlike the grouped blocks above. The switch finds a match the same
                // way whatever the order.
                case PlasticMethodsVersion0.Cancel:
                    method = PlasticMethods.Cancel;
                    return true;
                case PlasticMethodsVersion0.ContactServer:
                    method = PlasticMethods.ContactServer;
                    return true;
                case PlasticMethodsVersion0.FilterBranchesCandidates:
                    method = PlasticMethods.FilterBranchesCandidates;
                    return true;
                // Finish and Cancel here are distinct from FwdTryFinish and FwdTryCancel near the
                // end. Each of the four has its own case.
                case PlasticMethodsVersion0.Finish:
                    method = PlasticMethods.Finish;
                    return true;
                case PlasticMethodsVersion0.GetBranchesCandidates:
                    method = PlasticMethods.GetBranchesCandidates;
                    return true;
                case PlasticMethodsVersion0.GetBranchesHeads:
                    method = PlasticMethods.GetBranchesHeads;
                    return true;
                case PlasticMethodsVersion0.GetChangesetsOnBranch:
                    method = PlasticMethods.GetChangesetsOnBranch;
                    return true;
                case PlasticMethodsVersion0.GetExistingCsets:
                    method = PlasticMethods.GetExistingCsets;
                    return true;
                case PlasticMethodsVersion0.GetNewObjectsInfo:
                    method = PlasticMethods.GetNewObjectsInfo;
                    return true;
                case PlasticMethodsVersion0.GetObjectGuid:
                    method = PlasticMethods.GetObjectGuid;
                    return true;
                case PlasticMethodsVersion0.GetObjectIdsFromGuids:
                    method = PlasticMethods.GetObjectIdsFromGuids;
                    return true;
                // GetPackage, StartGetPackage and FwdTryGetBigPackage are three different members,
                // as are ImportPackage, StartImportPackage and FwdTryImportPackage. Each maps only
                // to its same-named twin.
                case PlasticMethodsVersion0.GetPackage:
                    method = PlasticMethods.GetPackage;
                    return true;
                case PlasticMethodsVersion0.GetPendingChangesets:
                    method = PlasticMethods.GetPendingChangesets;
                    return true;
                case PlasticMethodsVersion0.GetPushedFileRevisions:
                    method = PlasticMethods.GetPushedFileRevisions;
                    return true;
                case PlasticMethodsVersion0.GetPushedFiles:
                    method = PlasticMethods.GetPushedFiles;
                    return true;
                case PlasticMethodsVersion0.GetReplicationSourcesForObjects:
                    method = PlasticMethods.GetReplicationSourcesForObjects;
                    return true;
                case PlasticMethodsVersion0.GetReplicationSyncStatus:
                    method = PlasticMethods.GetReplicationSyncStatus;
                    return true;
                case PlasticMethodsVersion0.GetStatus:
                    method = PlasticMethods.GetStatus;
                    return true;
                case PlasticMethodsVersion0.ImportPackage:
                    method = PlasticMethods.ImportPackage;
                    return true;
                // KeepTransactionAlive and RestoreTransactionAlive are mapped independently. The
                // conversion holds no transaction and needs no call to one before the other.
                case PlasticMethodsVersion0.KeepTransactionAlive:
                    method = PlasticMethods.KeepTransactionAlive;
                    return true;
                // ReplicationSetObjectData is separate from SetObjectData earlier and from
                // FwdTryReplicationSetObjectData later. Three cases cover the three members.
                case PlasticMethodsVersion0.ReplicationSetObjectData:
                    method = PlasticMethods.ReplicationSetObjectData;
                    return true;
                case PlasticMethodsVersion0.ResolveChangeset:
                    method = PlasticMethods.ResolveChangeset;
                    return true;
                case PlasticMethodsVersion0.RestoreTransactionAlive:
                    method = PlasticMethods.RestoreTransactionAlive;
                    return true;
                case PlasticMethodsVersion0.SendPackage:
                    method = PlasticMethods.SendPackage;
                    return true;
                // The four Start cases close the alphabetical run. Worked example:
                // PlasticMethodsVersion0.StartFetch gives PlasticMethods.StartFetch and true.
                case PlasticMethodsVersion0.StartFetch:
                    method = PlasticMethods.StartFetch;
                    return true;
                case PlasticMethodsVersion0.StartGetPackage:
                    method = PlasticMethods.StartGetPackage;
                    return true;
                case PlasticMethodsVersion0.StartImportPackage:
                    method = PlasticMethods.StartImportPackage;
                    return true;
                case PlasticMethodsVersion0.StartPush:
                    method = PlasticMethods.StartPush;
                    return true;
                // The Fwd cases begin here: three plain Fwd members, then eleven with the FwdTry
                // prefix. All fourteen convert with true; the prefix has no meaning inside this
                // switch.
                case PlasticMethodsVersion0.FwdContactServer:
                    method = PlasticMethods.FwdContactServer;
                    return true;
                case PlasticMethodsVersion0.FwdInstallServerCertificate:
                    method = PlasticMethods.FwdInstallServerCertificate;
                    return true;
                case PlasticMethodsVersion0.FwdSetServerEncryption:
                    method = PlasticMethods.FwdSetServerEncryption;
                    return true;
                // Worked example: PlasticMethodsVersion0.FwdTryRepCommitTransaction yields
                // PlasticMethods.FwdTryRepCommitTransaction, not the plain RepCommitTransaction
                // mapped near the top.
                case PlasticMethodsVersion0.FwdTryRepCommitTransaction:
                    method = PlasticMethods.FwdTryRepCommitTransaction;
                    return true;
                case PlasticMethodsVersion0.FwdTryRepRollbackTransaction:
                    method = PlasticMethods.FwdTryRepRollbackTransaction;
                    return true;
                case PlasticMethodsVersion0.FwdTryGetChangesetInfoByNumber:
                    method = PlasticMethods.FwdTryGetChangesetInfoByNumber;
                    return true;
                case PlasticMethodsVersion0.FwdTryExecuteAfterTrigger:
                    method = PlasticMethods.FwdTryExecuteAfterTrigger;
                    return true;
                case PlasticMethodsVersion0.FwdTryImportPackage:
                    method = PlasticMethods.FwdTryImportPackage;
                    return true;
                // FwdTryGetBigPackage and FwdTrySendBigPackage have no plain GetBigPackage or
                // SendBigPackage cases in this switch. They are mapped only in their Fwd form.
                case PlasticMethodsVersion0.FwdTryGetBigPackage:
                    method = PlasticMethods.FwdTryGetBigPackage;
                    return true;
                case PlasticMethodsVersion0.FwdTrySendBigPackage:
                    method = PlasticMethods.FwdTrySendBigPackage;
                    return true;
                case PlasticMethodsVersion0.FwdTryReplicationSetObjectData:
                    method = PlasticMethods.FwdTryReplicationSetObjectData;
                    return true;
                case PlasticMethodsVersion0.FwdTryGetStatus:
                    method = PlasticMethods.FwdTryGetStatus;
                    return true;
                case PlasticMethodsVersion0.FwdTryCancel:
                    method = PlasticMethods.FwdTryCancel;
                    return true;
                case PlasticMethodsVersion0.FwdTryFinish:
                    method = PlasticMethods.FwdTryFinish;
                    return true;
                // The seven CloudWorkspaceHandler cases are the last listed members. A member
                // added to PlasticMethodsVersion0 after them needs a case placed before default,
                // or it converts to Unknow with false.
                case PlasticMethodsVersion0.CloudWorkspaceHandlerCreate:
                    method = PlasticMethods.CloudWorkspaceHandlerCreate;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerGetList:
                    method = PlasticMethods.CloudWorkspaceHandlerGetList;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerGetConfig:
                    method = PlasticMethods.CloudWorkspaceHandlerGetConfig;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerSetConfig:
                    method = PlasticMethods.CloudWorkspaceHandlerSetConfig;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerDelete:
                    method = PlasticMethods.CloudWorkspaceHandlerDelete;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerAddMount:
                    method = PlasticMethods.CloudWorkspaceHandlerAddMount;
                    return true;
                case PlasticMethodsVersion0.CloudWorkspaceHandlerDeleteMount:
                    method = PlasticMethods.CloudWorkspaceHandlerDeleteMount;
                    return true;

                // Every value without a label lands here. That includes
                // PlasticMethodsVersion0.Unknow, which has no case of its own in this method, and
                // any integer cast to the enum that equals no listed member's value. For such a
                // value, method becomes PlasticMethods.Unknow and the call returns false.
                default:
                    // The assignment is needed even on failure, because C# requires an out
                    // parameter to be definitely assigned before every return. Unknow gives
                    // callers a fixed value to see if they ignore the bool.
                    method = PlasticMethods.Unknow;
                    // Returning false is how this method reports an unmapped input; it throws no
                    // exception for one.
                    return false;
            }
        }

        /// <summary>
        /// Converts a PlasticMethods value into the matching PlasticMethodsVersion0 value, the
        /// reverse of TryFromVersion0. It lists the same members in the same order, so for each of
        /// them a call to TryFromVersion0 followed by this method returns the starting value, and
        /// the round trip the other way holds too. Failure writes PlasticMethodsVersion0.Unknow and
        /// returns false.
        /// </summary>
        public static bool TryToVersion0(PlasticMethods method, out PlasticMethodsVersion0 methodV0)
        {
            // As in the first switch, the labels are constants of PlasticMethods, so the fact that
            // this compiles shows each listed member has a distinct underlying value in that enum.
            // The numbers used by the two enums may differ without affecting the result.
            switch (method)
            {
                // Unknow has an explicit case here, unlike in TryFromVersion0, where it reaches
                // default. The outcome is the same as default. The failure marker therefore gives
                // Unknow with false in both directions.
                case PlasticMethods.Unknow:
                    methodV0 = PlasticMethodsVersion0.Unknow;
                    // Because this returns false, Unknow never counts as a successful conversion,
                    // so callers cannot take the failure marker for a real method.
                    return false;

                // Each case below mirrors its counterpart in TryFromVersion0 with the two enums
                // swapped. Worked example: PlasticMethods.ChangeInCallContext sets methodV0 to
                // PlasticMethodsVersion0.ChangeInCallContext and returns true.
                case PlasticMethods.ChangeInCallContext:
                    methodV0 = PlasticMethodsVersion0.ChangeInCallContext;
                    return true;
                case PlasticMethods.InternalUnknownYet:
                    methodV0 = PlasticMethodsVersion0.InternalUnknownYet;
                    return true;
                case PlasticMethods.Internal:
                    methodV0 = PlasticMethodsVersion0.Internal;
                    return true;
                case PlasticMethods.InternalReadOnly:
                    methodV0 = PlasticMethodsVersion0.InternalReadOnly;
                    return true;
                // These cases must keep the same pairing as their mirrors above. If the first
                // switch mapped X to Y and this one mapped Y to anything other than X, a value
                // would change identity after a round trip even though both calls return true.
                case PlasticMethods.CheckRepositoryExists:
                    methodV0 = PlasticMethodsVersion0.CheckRepositoryExists;
                    return true;
                case PlasticMethods.CreateRepository:
                    methodV0 = PlasticMethodsVersion0.CreateRepository;
                    return true;
                case PlasticMethods.CreateRepositoryWithGuid:
                    methodV0 = PlasticMethodsVersion0.CreateRepositoryWithGuid;
                    return true;
                case PlasticMethods.AddRepository:
                    methodV0 = PlasticMethodsVersion0.AddRepository;
                    return true;
                case PlasticMethods.DeleteRepository:
                    methodV0 = PlasticMethodsVersion0.DeleteRepository;
                    return true;
                case PlasticMethods.RenameRepository:
                    methodV0 = PlasticMethodsVersion0.RenameRepository;
                    return true;
                case PlasticMethods.GetRepositoryList:
                    methodV0 = PlasticMethodsVersion0.GetRepositoryList;
                    return true;
                case PlasticMethods.GetRepositoryInfoByRepId:
                    methodV0 = PlasticMethodsVersion0.GetRepositoryInfoByRepId;
                    return true;
                case PlasticMethods.GetRepositoryInfoByName:
                    methodV0 = PlasticMethodsVersion0.GetRepositoryInfoByName;
                    return true;
                // Worked round trip: starting from PlasticMethodsVersion0.RepRollbackTransaction,
                // TryFromVersion0 gives PlasticMethods.RepRollbackTransaction. This case turns it
                // back into PlasticMethodsVersion0.RepRollbackTransaction, and both calls return
                // true.
                case PlasticMethods.RepCommitTransaction:
                    methodV0 = PlasticMethodsVersion0.RepCommitTransaction;
                    return true;
                case PlasticMethods.RepRollbackTransaction:
                    methodV0 = PlasticMethodsVersion0.RepRollbackTransaction;
                    return true;
                case PlasticMethods.GetRepositoryServerInfo:
                    methodV0 = PlasticMethodsVersion0.GetRepositoryServerInfo;
                    return true;
                case PlasticMethods.CheckRepositoryServerDB:
                    methodV0 = PlasticMethodsVersion0.CheckRepositoryServerDB;
                    return true;
                case PlasticMethods.CheckRepositoryDB:
                    methodV0 = PlasticMethodsVersion0.CheckRepositoryDB;
                    return true;
                case PlasticMethods.CheckConnection:
                    methodV0 = PlasticMethodsVersion0.CheckConnection;
                    return true;
                case PlasticMethods.GetWorkingMode:
                    methodV0 = PlasticMethodsVersion0.GetWorkingMode;
                    return true;
                case PlasticMethods.CheckConnectionToRepository:
                    methodV0 = PlasticMethodsVersion0.CheckConnectionToRepository;
                    return true;
                // The branch cases map back one to one. A PlasticMethods member that
                // TryFromVersion0 can produce but that has no case here would make this method
                // return false, so the two lists have to grow together.
                case PlasticMethods.CreateBranch:
                    methodV0 = PlasticMethodsVersion0.CreateBranch;
                    return true;
                case PlasticMethods.CreateBranchWithUtcTicks:
                    methodV0 = PlasticMethodsVersion0.CreateBranchWithUtcTicks;
                    return true;
                case PlasticMethods.CheckBranchExists:
                    methodV0 = PlasticMethodsVersion0.CheckBranchExists;
                    return true;
                case PlasticMethods.DeleteBranch:
                    methodV0 = PlasticMethodsVersion0.DeleteBranch;
                    return true;
                case PlasticMethods.RenameBranch:
                    methodV0 = PlasticMethodsVersion0.RenameBranch;
                    return true;
                case PlasticMethods.GetBranchInfoByGuid:
                    methodV0 = PlasticMethodsVersion0.GetBranchInfoByGuid;
                    return true;
                case PlasticMethods.GetBranchInfoById:
                    methodV0 = PlasticMethodsVersion0.GetBranchInfoById;
                    return true;
                case PlasticMethods.GetBranchInfos:
                    methodV0 = PlasticMethodsVersion0.GetBranchInfos;
                    return true;
                case PlasticMethods.GetBranchInfoByName:
                    methodV0 = PlasticMethodsVersion0.GetBranchInfoByName;
                    return true;
                case PlasticMethods.GetBranchList:
                    methodV0 = PlasticMethodsVersion0.GetBranchList;
                    return true;
                case PlasticMethods.GetMainBranch:
                    methodV0 = PlasticMethodsVersion0.GetMainBranch;
                    return true;
                case PlasticMethods.UpdateBranchHead:
                    methodV0 = PlasticMethodsVersion0.UpdateBranchHead;
                    return true;
                case PlasticMethods.IsBranchEmpty:
                    methodV0 = PlasticMethodsVersion0.IsBranchEmpty;
                    return true;
                // PlasticMethods.ExecuteAfterTrigger maps to
                // PlasticMethodsVersion0.ExecuteAfterTrigger. FwdTryExecuteAfterTrigger has its
                // own case further down and is never folded into this one.
                case PlasticMethods.CreateTrigger:
                    methodV0 = PlasticMethodsVersion0.CreateTrigger;
                    return true;
                case PlasticMethods.DeleteTrigger:
                    methodV0 = PlasticMethodsVersion0.DeleteTrigger;
                    return true;
                case PlasticMethods.UpdateTrigger:
                    methodV0 = PlasticMethodsVersion0.UpdateTrigger;
                    return true;
                case PlasticMethods.GetTrigger:
                    methodV0 = PlasticMethodsVersion0.GetTrigger;
                    return true;
                case PlasticMethods.GetTriggerList:
                    methodV0 = PlasticMethodsVersion0.GetTriggerList;
                    return true;
                case PlasticMethods.GetFullTriggerList:
                    methodV0 = PlasticMethodsVersion0.GetFullTriggerList;
                    return true;
                case PlasticMethods.ExecuteAfterTrigger:
                    methodV0 = PlasticMethodsVersion0.ExecuteAfterTrigger;
                    return true;
                case PlasticMethods.GetLinkInfo:
                    methodV0 = PlasticMethodsVersion0.GetLinkInfo;
                    return true;
                case PlasticMethods.GetLinkInfoByName:
                    methodV0 = PlasticMethodsVersion0.GetLinkInfoByName;
                    return true;
                case PlasticMethods.GetLinkList:
                    methodV0 = PlasticMethodsVersion0.GetLinkList;
                    return true;
                // The attribute block holds the same ten pairs as in TryFromVersion0, in the same
                // order, so the two blocks can be checked line by line.
                case PlasticMethods.CreateAttribute:
                    methodV0 = PlasticMethodsVersion0.CreateAttribute;
                    return true;
                case PlasticMethods.DeleteAttribute:
                    methodV0 = PlasticMethodsVersion0.DeleteAttribute;
                    return true;
                case PlasticMethods.RenameAttribute:
                    methodV0 = PlasticMethodsVersion0.RenameAttribute;
                    return true;
                case PlasticMethods.AddAttributesToObjects:
                    methodV0 = PlasticMethodsVersion0.AddAttributesToObjects;
                    return true;
                case PlasticMethods.DeleteAttributeFromObject:
                    methodV0 = PlasticMethodsVersion0.DeleteAttributeFromObject;
                    return true;
                case PlasticMethods.GetAttributeInfo:
                    methodV0 = PlasticMethodsVersion0.GetAttributeInfo;
                    return true;
                case PlasticMethods.GetAttributeInfoByName:
                    methodV0 = PlasticMethodsVersion0.GetAttributeInfoByName;
                    return true;
                case PlasticMethods.GetAttributeRealizationForObjects:
                    methodV0 = PlasticMethodsVersion0.GetAttributeRealizationForObjects;
                    return true;
                case PlasticMethods.GetAttributeRealizationForObjectsByAttName:
                    methodV0 = PlasticMethodsVersion0.GetAttributeRealizationForObjectsByAttName;
                    return true;
                case PlasticMethods.GetValuesForAttribute:
                    methodV0 = PlasticMethodsVersion0.GetValuesForAttribute;
                    return true;
                case PlasticMethods.GetServerInstanceId:
                    methodV0 = PlasticMethodsVersion0.GetServerInstanceId;
                    return true;
                case PlasticMethods.GetUtcTimestamp:
                    methodV0 = PlasticMethodsVersion0.GetUtcTimestamp;
                    return true;
                // Worked example: PlasticMethods.NetworkBenchmarckUpload yields
                // PlasticMethodsVersion0.NetworkBenchmarckUpload with true.
                case PlasticMethods.NetworkBenchmarkDownload:
                    methodV0 = PlasticMethodsVersion0.NetworkBenchmarkDownload;
                    return true;
                case PlasticMethods.NetworkBenchmarckUpload:
                    methodV0 = PlasticMethodsVersion0.NetworkBenchmarckUpload;
                    return true;
                case PlasticMethods.GetLiceseData:
                    methodV0 = PlasticMethodsVersion0.GetLiceseData;
                    return true;
                case PlasticMethods.UpdateLicense:
                    methodV0 = PlasticMethodsVersion0.UpdateLicense;
                    return true;
                case PlasticMethods.ConnectToPlasticTube:
                    methodV0 = PlasticMethodsVersion0.ConnectToPlasticTube;
                    return true;
                case PlasticMethods.GetTubeUser:
                    methodV0 = PlasticMethodsVersion0.GetTubeUser;
                    return true;
                case PlasticMethods.DisconnectFromPlasticTube:
                    methodV0 = PlasticMethodsVersion0.DisconnectFromPlasticTube;
                    return true;
                case PlasticMethods.GetTubeConfiguration:
                    methodV0 = PlasticMethodsVersion0.GetTubeConfiguration;
                    return true;
                case PlasticMethods.IsConnectedToPlasticTube:
                    methodV0 = PlasticMethodsVersion0.IsConnectedToPlasticTube;
                    return true;
                // SetServerEncryption converts to its Version0 twin here. FwdSetServerEncryption
                // has its own case later, so the two never merge in either direction.
                case PlasticMethods.SetServerEncryption:
                    methodV0 = PlasticMethodsVersion0.SetServerEncryption;
                    return true;
                case PlasticMethods.SetTubeConfiguration:
                    methodV0 = PlasticMethodsVersion0.SetTubeConfiguration;
                    return true;
                case PlasticMethods.InstallServerCertificate:
                    methodV0 = PlasticMethodsVersion0.InstallServerCertificate;
                    return true;
                case PlasticMethods.NotifyCloudTransferredSize:
                    methodV0 = PlasticMethodsVersion0.NotifyCloudTransferredSize;
                    return true;
                case PlasticMethods.ExecuteAdminCommand:
                    methodV0 = PlasticMethodsVersion0.ExecuteAdminCommand;
                    return true;
                case PlasticMethods.GetWebadminPortAndProtocol:
                    methodV0 = PlasticMethodsVersion0.GetWebadminPortAndProtocol;
                    return true;
                // The nine marker cases follow, in the same order as in the first method.
                case PlasticMethods.CheckMarkerExists:
                    methodV0 = PlasticMethodsVersion0.CheckMarkerExists;
                    return true;
                case PlasticMethods.CreateMarker:
                    methodV0 = PlasticMethodsVersion0.CreateMarker;
                    return true;
                case PlasticMethods.CreateMarkerWithUtcTimeTicks:
                    methodV0 = PlasticMethodsVersion0.CreateMarkerWithUtcTimeTicks;
                    return true;
                case PlasticMethods.DeleteMarker:
                    methodV0 = PlasticMethodsVersion0.DeleteMarker;
                    return true;
                case PlasticMethods.RenameMarker:
                    methodV0 = PlasticMethodsVersion0.RenameMarker;
                    return true;
                case PlasticMethods.MarkChangeset:
                    methodV0 = PlasticMethodsVersion0.MarkChangeset;
                    return true;
                case PlasticMethods.GetMarkerInfo:
                    methodV0 = PlasticMethodsVersion0.GetMarkerInfo;
                    return true;
                case PlasticMethods.GetMarkerInfoByName:
                    methodV0 = PlasticMethodsVersion0.GetMarkerInfoByName;
                    return true;
                case PlasticMethods.GetMarkerList:
                    methodV0 = PlasticMethodsVersion0.GetMarkerList;
                    return true;
                case PlasticMethods.Unlock:
                    methodV0 = PlasticMethodsVersion0.Unlock;
                    return true;
                case PlasticMethods.ListLocks:
                    methodV0 = PlasticMethodsVersion0.ListLocks;
                    return true;
                // Review and comment cases map back unchanged. Worked example:
                // PlasticMethods.SetCodeReviewCommentAppliedInChangeset gives
                // PlasticMethodsVersion0.SetCodeReviewCommentAppliedInChangeset and true.
                case PlasticMethods.CreateReview:
                    methodV0 = PlasticMethodsVersion0.CreateReview;
                    return true;
                case PlasticMethods.DeleteReview:
                    methodV0 = PlasticMethodsVersion0.DeleteReview;
                    return true;
                case PlasticMethods.EditReview:
                    methodV0 = PlasticMethodsVersion0.EditReview;
                    return true;
                case PlasticMethods.CreateComment:
                    methodV0 = PlasticMethodsVersion0.CreateComment;
                    return true;
                case PlasticMethods.DeleteComment:
                    methodV0 = PlasticMethodsVersion0.DeleteComment;
                    return true;
                case PlasticMethods.EditComment:
                    methodV0 = PlasticMethodsVersion0.EditComment;
                    return true;
                case PlasticMethods.CreateCodeReviewComment:
                    methodV0 = PlasticMethodsVersion0.CreateCodeReviewComment;
                    return true;
                case PlasticMethods.CreateCodeReviewCommentReply:
                    methodV0 = PlasticMethodsVersion0.CreateCodeReviewCommentReply;
                    return true;
                case PlasticMethods.SetCodeReviewCommentAppliedInChangeset:
                    methodV0 = PlasticMethodsVersion0.SetCodeReviewCommentAppliedInChangeset;
                    return true;
                // GetRevisionInfo and GetRevisionsInfo get separate cases here as well. A crossed
                // target would compile and would break the round trip for both members at once.
                case PlasticMethods.GetRevisionInfo:
                    methodV0 = PlasticMethodsVersion0.GetRevisionInfo;
                    return true;
                case PlasticMethods.GetRevisionsInfo:
                    methodV0 = PlasticMethodsVersion0.GetRevisionsInfo;
                    return true;
                case PlasticMethods.GetObjectData:
                    methodV0 = PlasticMethodsVersion0.GetObjectData;
                    return true;
                case PlasticMethods.GetObjectsData:
                    methodV0 = PlasticMethodsVersion0.GetObjectsData;
                    return true;
                case PlasticMethods.SetObjectData:
                    methodV0 = PlasticMethodsVersion0.SetObjectData;
                    return true;
                case PlasticMethods.SetObjectsData:
                    methodV0 = PlasticMethodsVersion0.SetObjectsData;
                    return true;
                case PlasticMethods.RemoveFilesData:
                    methodV0 = PlasticMethodsVersion0.RemoveFilesData;
                    return true;
                case PlasticMethods.GetRevisionChildren:
                    methodV0 = PlasticMethodsVersion0.GetRevisionChildren;
                    return true;
                // The CheckIn cases map back to the same three Version0 members they came from,
                // each with true.
                case PlasticMethods.TryCheckIn:
                    methodV0 = PlasticMethodsVersion0.TryCheckIn;
                    return true;
                case PlasticMethods.CheckIn:
                    methodV0 = PlasticMethodsVersion0.CheckIn;
                    return true;
                case PlasticMethods.CheckInChangedTree:
                    methodV0 = PlasticMethodsVersion0.CheckInChangedTree;
                    return true;
                case PlasticMethods.GetRevisionHistory:
                    methodV0 = PlasticMethodsVersion0.GetRevisionHistory;
                    return true;
                case PlasticMethods.GetRevisionTree:
                    methodV0 = PlasticMethodsVersion0.GetRevisionTree;
                    return true;
                case PlasticMethods.GetItemInfo:
                    methodV0 = PlasticMethodsVersion0.GetItemInfo;
                    return true;
                case PlasticMethods.GetLastItemNames:
                    methodV0 = PlasticMethodsVersion0.GetLastItemNames;
                    return true;
                case PlasticMethods.ChangeRevisionType:
                    methodV0 = PlasticMethodsVersion0.ChangeRevisionType;
                    return true;
                case PlasticMethods.GetBranchExplorer:
                    methodV0 = PlasticMethodsVersion0.GetBranchExplorer;
                    return true;
                case PlasticMethods.ExecuteSimpleQuery:
                    methodV0 = PlasticMethodsVersion0.ExecuteSimpleQuery;
                    return true;
                case PlasticMethods.ExecuteSimpleQueries:
                    methodV0 = PlasticMethodsVersion0.ExecuteSimpleQueries;
                    return true;
                // Worked example: PlasticMethods.ExecuteQuery gives
                // PlasticMethodsVersion0.ExecuteQuery and true, independent of the two
                // simple-query cases above it.
                case PlasticMethods.ExecuteQuery:
                    methodV0 = PlasticMethodsVersion0.ExecuteQuery;
                    return true;
                case PlasticMethods.ResolveRevSpec:
                    methodV0 = PlasticMethodsVersion0.ResolveRevSpec;
                    return true;
                case PlasticMethods.UpdateObject:
                    methodV0 = PlasticMethodsVersion0.UpdateObject;
                    return true;
                // The ByNumber and ByGuid changeset-info members map back one by one.
                // FwdTryGetChangesetInfoByNumber is a different member with its own case among the
                // Fwd entries.
                case PlasticMethods.GetChangesetInfoByNumber:
                    methodV0 = PlasticMethodsVersion0.GetChangesetInfoByNumber;
                    return true;
                case PlasticMethods.GetChangesetsInfoByNumber:
                    methodV0 = PlasticMethodsVersion0.GetChangesetsInfoByNumber;
                    return true;
                case PlasticMethods.GetChangesetInfoByGuid:
                    methodV0 = PlasticMethodsVersion0.GetChangesetInfoByGuid;
                    return true;
                case PlasticMethods.CalculateMerge:
                    methodV0 = PlasticMethodsVersion0.CalculateMerge;
                    return true;
                case PlasticMethods.MergeTo:
                    methodV0 = PlasticMethodsVersion0.MergeTo;
                    return true;
                case PlasticMethods.GetAnnotate:
                    methodV0 = PlasticMethodsVersion0.GetAnnotate;
                    return true;
                case PlasticMethods.GetAnnotateGraphForBranchDifferences:
                    methodV0 = PlasticMethodsVersion0.GetAnnotateGraphForBranchDifferences;
                    return true;
                case PlasticMethods.GetAnnotateGraphForChangesetDifferences:
                    methodV0 = PlasticMethodsVersion0.GetAnnotateGraphForChangesetDifferences;
                    return true;
                // ArchiveData and UnarchiveData map back to their own twins. The conversion has no
                // notion of opposite operations.
                case PlasticMethods.ArchiveData:
                    methodV0 = PlasticMethodsVersion0.ArchiveData;
                    return true;
                case PlasticMethods.UnarchiveData:
                    methodV0 = PlasticMethodsVersion0.UnarchiveData;
                    return true;
                case PlasticMethods.GetFirstChangesetOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetFirstChangesetOnBranch;
                    return true;
                case PlasticMethods.GetParentChangesetForBranch:
                    methodV0 = PlasticMethodsVersion0.GetParentChangesetForBranch;
                    return true;
                case PlasticMethods.GetLastChangesetOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetLastChangesetOnBranch;
                    return true;
                case PlasticMethods.GetNewestChangesetForRepository:
                    methodV0 = PlasticMethodsVersion0.GetNewestChangesetForRepository;
                    return true;
                // The eight changeset-tree cases mirror those in TryFromVersion0. If one were
                // missing here, that member could be converted only from Version0 and not back.
                case PlasticMethods.GetChangesetTree:
                    methodV0 = PlasticMethodsVersion0.GetChangesetTree;
                    return true;
                case PlasticMethods.GetChangesetCloakedTree:
                    methodV0 = PlasticMethodsVersion0.GetChangesetCloakedTree;
                    return true;
                case PlasticMethods.GetLastChangesetTreeOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetLastChangesetTreeOnBranch;
                    return true;
                case PlasticMethods.GetLastChangesetCloakedTreeOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetLastChangesetCloakedTreeOnBranch;
                    return true;
                case PlasticMethods.GetChangesetTreeForRevision:
                    methodV0 = PlasticMethodsVersion0.GetChangesetTreeForRevision;
                    return true;
                case PlasticMethods.GetChangesetTreeForRevisionByRevSpec:
                    methodV0 = PlasticMethodsVersion0.GetChangesetTreeForRevisionByRevSpec;
                    return true;
                case PlasticMethods.GetChangesetCloakedTreeForRevisionByRevSpec:
                    methodV0 = PlasticMethodsVersion0.GetChangesetCloakedTreeForRevisionByRevSpec;
                    return true;
                case PlasticMethods.GetPartialChangesetTree:
                    methodV0 = PlasticMethodsVersion0.GetPartialChangesetTree;
                    return true;
                case PlasticMethods.GetNewRepositoryIds:
                    methodV0 = PlasticMethodsVersion0.GetNewRepositoryIds;
                    return true;
                // The diff cases and the changeset moves after them follow the same rule of one
                // label and one target. No case body is shared between labels in this switch
                // either.
                case PlasticMethods.Diff:
                    methodV0 = PlasticMethodsVersion0.Diff;
                    return true;
                case PlasticMethods.DiffWithChanges:
                    methodV0 = PlasticMethodsVersion0.DiffWithChanges;
                    return true;
                case PlasticMethods.SubtreeDiff:
                    methodV0 = PlasticMethodsVersion0.SubtreeDiff;
                    return true;
                case PlasticMethods.MoveChangeset:
                    methodV0 = PlasticMethodsVersion0.MoveChangeset;
                    return true;
                case PlasticMethods.DeleteChangeset:
                    methodV0 = PlasticMethodsVersion0.DeleteChangeset;
                    return true;
                case PlasticMethods.ResetRepositoryDateIfEmpty:
                    methodV0 = PlasticMethodsVersion0.ResetRepositoryDateIfEmpty;
                    return true;
                case PlasticMethods.GetChangesetsInfoByGuid:
                    methodV0 = PlasticMethodsVersion0.GetChangesetsInfoByGuid;
                    return true;
                case PlasticMethods.GetNotMergedHeadsOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetNotMergedHeadsOnBranch;
                    return true;
                case PlasticMethods.GetUnlinkedFromBaseChangesets:
                    methodV0 = PlasticMethodsVersion0.GetUnlinkedFromBaseChangesets;
                    return true;
                case PlasticMethods.GetMergeLinks:
                    methodV0 = PlasticMethodsVersion0.GetMergeLinks;
                    return true;
                case PlasticMethods.GetChangesetTreeForVirtualRevision:
                    methodV0 = PlasticMethodsVersion0.GetChangesetTreeForVirtualRevision;
                    return true;
                // GetObjectGuids and the lock cases that follow map back in the order used above.
                case PlasticMethods.GetObjectGuids:
                    methodV0 = PlasticMethodsVersion0.GetObjectGuids;
                    return true;
                case PlasticMethods.GetLockRule:
                    methodV0 = PlasticMethodsVersion0.GetLockRule;
                    return true;
                case PlasticMethods.AddLockRule:
                    methodV0 = PlasticMethodsVersion0.AddLockRule;
                    return true;
                case PlasticMethods.LockItems:
                    methodV0 = PlasticMethodsVersion0.LockItems;
                    return true;
                case PlasticMethods.EditLockedItems:
                    methodV0 = PlasticMethodsVersion0.EditLockedItems;
                    return true;
                case PlasticMethods.GetRevisionMerges:
                    methodV0 = PlasticMethodsVersion0.GetRevisionMerges;
                    return true;
                case PlasticMethods.ListBindingsFiles:
                    methodV0 = PlasticMethodsVersion0.ListBindingsFiles;
                    return true;
                case PlasticMethods.DownloadBindingsFiles:
                    methodV0 = PlasticMethodsVersion0.DownloadBindingsFiles;
                    return true;
                case PlasticMethods.UploadBindingsFile:
                    methodV0 = PlasticMethodsVersion0.UploadBindingsFile;
                    return true;
                // Purge cases: PlasticMethods.TryUnregisterPurgeRequest gives
                // PlasticMethodsVersion0.TryUnregisterPurgeRequest and true, like any other
                // member.
                case PlasticMethods.RegisterPurgeRequest:
                    methodV0 = PlasticMethodsVersion0.RegisterPurgeRequest;
                    return true;
                case PlasticMethods.GetPurgeReport:
                    methodV0 = PlasticMethodsVersion0.GetPurgeReport;
                    return true;
                case PlasticMethods.TryExecutePurge:
                    methodV0 = PlasticMethodsVersion0.TryExecutePurge;
                    return true;
                case PlasticMethods.GetPurgeHistory:
                    methodV0 = PlasticMethodsVersion0.GetPurgeHistory;
                    return true;
                case PlasticMethods.TryUnregisterPurgeRequest:
                    methodV0 = PlasticMethodsVersion0.TryUnregisterPurgeRequest;
                    return true;
                // The eight permission, inheritance and owner pairs mirror the first switch.
                case PlasticMethods.SetPermissions:
                    methodV0 = PlasticMethodsVersion0.SetPermissions;
                    return true;
                case PlasticMethods.RemovePermissions:
                    methodV0 = PlasticMethodsVersion0.RemovePermissions;
                    return true;
                case PlasticMethods.CalculateAcl:
                    methodV0 = PlasticMethodsVersion0.CalculateAcl;
                    return true;
                case PlasticMethods.RemoveInheritance:
                    methodV0 = PlasticMethodsVersion0.RemoveInheritance;
                    return true;
                case PlasticMethods.AddInheritance:
                    methodV0 = PlasticMethodsVersion0.AddInheritance;
                    return true;
                case PlasticMethods.ReplaceInheritance:
                    methodV0 = PlasticMethodsVersion0.ReplaceInheritance;
                    return true;
                case PlasticMethods.SetOwner:
                    methodV0 = PlasticMethodsVersion0.SetOwner;
                    return true;
                case PlasticMethods.GetOwner:
                    methodV0 = PlasticMethodsVersion0.GetOwner;
                    return true;
                // Security-member and user cases run up to ChangeUserPassword. Worked example:
                // PlasticMethods.DeactivateUser yields PlasticMethodsVersion0.DeactivateUser and
                // true.
                case PlasticMethods.GetSecurityMembers:
                    methodV0 = PlasticMethodsVersion0.GetSecurityMembers;
                    return true;
                case PlasticMethods.GetUsers:
                    methodV0 = PlasticMethodsVersion0.GetUsers;
                    return true;
                case PlasticMethods.GetGroups:
                    methodV0 = PlasticMethodsVersion0.GetGroups;
                    return true;
                case PlasticMethods.GetGroupSecurityMembers:
                    methodV0 = PlasticMethodsVersion0.GetGroupSecurityMembers;
                    return true;
                case PlasticMethods.GetSecurityMemberFromName:
                    methodV0 = PlasticMethodsVersion0.GetSecurityMemberFromName;
                    return true;
                case PlasticMethods.GetActiveUsers:
                    methodV0 = PlasticMethodsVersion0.GetActiveUsers;
                    return true;
                case PlasticMethods.GetInactiveUsers:
                    methodV0 = PlasticMethodsVersion0.GetInactiveUsers;
                    return true;
                case PlasticMethods.GetMaxUsersNumber:
                    methodV0 = PlasticMethodsVersion0.GetMaxUsersNumber;
                    return true;
                case PlasticMethods.ActivateUser:
                    methodV0 = PlasticMethodsVersion0.ActivateUser;
                    return true;
                case PlasticMethods.IsAdministrator:
                    methodV0 = PlasticMethodsVersion0.IsAdministrator;
                    return true;
                case PlasticMethods.DeactivateUser:
                    methodV0 = PlasticMethodsVersion0.DeactivateUser;
                    return true;
                case PlasticMethods.ChangeUserPassword:
                    methodV0 = PlasticMethodsVersion0.ChangeUserPassword;
                    return true;
                // GetOidcSignInUrl and the three Seid cases map back unchanged. GetNameFromSeid
                // and GetSeidFromName must keep their own targets here, just as above.
                case PlasticMethods.GetOidcSignInUrl:
                    methodV0 = PlasticMethodsVersion0.GetOidcSignInUrl;
                    return true;
                case PlasticMethods.GetSeid:
                    methodV0 = PlasticMethodsVersion0.GetSeid;
                    return true;
                case PlasticMethods.GetNameFromSeid:
                    methodV0 = PlasticMethodsVersion0.GetNameFromSeid;
                    return true;
                case PlasticMethods.GetSeidFromName:
                    methodV0 = PlasticMethodsVersion0.GetSeidFromName;
                    return true;
                // The six secured-path cases each map to the Version0 member of identical name.
                case PlasticMethods.CreateSecuredPath:
                    methodV0 = PlasticMethodsVersion0.CreateSecuredPath;
                    return true;
                case PlasticMethods.UpdateSecuredPath:
                    methodV0 = PlasticMethodsVersion0.UpdateSecuredPath;
                    return true;
                case PlasticMethods.GetSecuredPaths:
                    methodV0 = PlasticMethodsVersion0.GetSecuredPaths;
                    return true;
                case PlasticMethods.GetSecuredPath:
                    methodV0 = PlasticMethodsVersion0.GetSecuredPath;
                    return true;
                case PlasticMethods.DeleteSecuredPath:
                    methodV0 = PlasticMethodsVersion0.DeleteSecuredPath;
                    return true;
                case PlasticMethods.GetAllSecuredPaths:
                    methodV0 = PlasticMethodsVersion0.GetAllSecuredPaths;
                    return true;
                // GetObjectsDataFromCacheHandler maps back on its own, independent of
                // GetObjectsData.
                case PlasticMethods.GetObjectsDataFromCacheHandler:
                    methodV0 = PlasticMethodsVersion0.GetObjectsDataFromCacheHandler;
                    return true;
                // The alphabetical run from Cancel to StartPush repeats here in the same order as
                // in TryFromVersion0.
                case PlasticMethods.Cancel:
                    methodV0 = PlasticMethodsVersion0.Cancel;
                    return true;
                case PlasticMethods.ContactServer:
                    methodV0 = PlasticMethodsVersion0.ContactServer;
                    return true;
                case PlasticMethods.FilterBranchesCandidates:
                    methodV0 = PlasticMethodsVersion0.FilterBranchesCandidates;
                    return true;
                case PlasticMethods.Finish:
                    methodV0 = PlasticMethodsVersion0.Finish;
                    return true;
                case PlasticMethods.GetBranchesCandidates:
                    methodV0 = PlasticMethodsVersion0.GetBranchesCandidates;
                    return true;
                case PlasticMethods.GetBranchesHeads:
                    methodV0 = PlasticMethodsVersion0.GetBranchesHeads;
                    return true;
                case PlasticMethods.GetChangesetsOnBranch:
                    methodV0 = PlasticMethodsVersion0.GetChangesetsOnBranch;
                    return true;
                case PlasticMethods.GetExistingCsets:
                    methodV0 = PlasticMethodsVersion0.GetExistingCsets;
                    return true;
                case PlasticMethods.GetNewObjectsInfo:
                    methodV0 = PlasticMethodsVersion0.GetNewObjectsInfo;
                    return true;
                case PlasticMethods.GetObjectGuid:
                    methodV0 = PlasticMethodsVersion0.GetObjectGuid;
                    return true;
                case PlasticMethods.GetObjectIdsFromGuids:
                    methodV0 = PlasticMethodsVersion0.GetObjectIdsFromGuids;
                    return true;
                // Worked example: PlasticMethods.GetPackage yields
                // PlasticMethodsVersion0.GetPackage and true. StartGetPackage and
                // FwdTryGetBigPackage each reach their own labels.
                case PlasticMethods.GetPackage:
                    methodV0 = PlasticMethodsVersion0.GetPackage;
                    return true;
                case PlasticMethods.GetPendingChangesets:
                    methodV0 = PlasticMethodsVersion0.GetPendingChangesets;
                    return true;
                case PlasticMethods.GetPushedFileRevisions:
                    methodV0 = PlasticMethodsVersion0.GetPushedFileRevisions;
                    return true;
                case PlasticMethods.GetPushedFiles:
                    methodV0 = PlasticMethodsVersion0.GetPushedFiles;
                    return true;
                case PlasticMethods.GetReplicationSourcesForObjects:
                    methodV0 = PlasticMethodsVersion0.GetReplicationSourcesForObjects;
                    return true;
                case PlasticMethods.GetReplicationSyncStatus:
                    methodV0 = PlasticMethodsVersion0.GetReplicationSyncStatus;
                    return true;
                case PlasticMethods.GetStatus:
                    methodV0 = PlasticMethodsVersion0.GetStatus;
                    return true;
                case PlasticMethods.ImportPackage:
                    methodV0 = PlasticMethodsVersion0.ImportPackage;
                    return true;
                // KeepTransactionAlive and RestoreTransactionAlive map back independently. Nothing
                // here keeps or restores any transaction.
                case PlasticMethods.KeepTransactionAlive:
                    methodV0 = PlasticMethodsVersion0.KeepTransactionAlive;
                    return true;
                case PlasticMethods.ReplicationSetObjectData:
                    methodV0 = PlasticMethodsVersion0.ReplicationSetObjectData;
                    return true;
                case PlasticMethods.ResolveChangeset:
                    methodV0 = PlasticMethodsVersion0.ResolveChangeset;
                    return true;
                case PlasticMethods.RestoreTransactionAlive:
                    methodV0 = PlasticMethodsVersion0.RestoreTransactionAlive;
                    return true;
                case PlasticMethods.SendPackage:
                    methodV0 = PlasticMethodsVersion0.SendPackage;
                    return true;
                case PlasticMethods.StartFetch:
                    methodV0 = PlasticMethodsVersion0.StartFetch;
                    return true;
                case PlasticMethods.StartGetPackage:
                    methodV0 = PlasticMethodsVersion0.StartGetPackage;
                    return true;
                case PlasticMethods.StartImportPackage:
                    methodV0 = PlasticMethodsVersion0.StartImportPackage;
                    return true;
                case PlasticMethods.StartPush:
                    methodV0 = PlasticMethodsVersion0.StartPush;
                    return true;
                // The fourteen Fwd cases mirror the first switch. Worked example:
                // PlasticMethods.FwdTryCancel gives PlasticMethodsVersion0.FwdTryCancel, not
                // PlasticMethodsVersion0.Cancel.
                case PlasticMethods.FwdContactServer:
                    methodV0 = PlasticMethodsVersion0.FwdContactServer;
                    return true;
                case PlasticMethods.FwdInstallServerCertificate:
                    methodV0 = PlasticMethodsVersion0.FwdInstallServerCertificate;
                    return true;
                case PlasticMethods.FwdSetServerEncryption:
                    methodV0 = PlasticMethodsVersion0.FwdSetServerEncryption;
                    return true;
                case PlasticMethods.FwdTryRepCommitTransaction:
                    methodV0 = PlasticMethodsVersion0.FwdTryRepCommitTransaction;
                    return true;
                case PlasticMethods.FwdTryRepRollbackTransaction:
                    methodV0 = PlasticMethodsVersion0.FwdTryRepRollbackTransaction;
                    return true;
                case PlasticMethods.FwdTryGetChangesetInfoByNumber:
                    methodV0 = PlasticMethodsVersion0.FwdTryGetChangesetInfoByNumber;
                    return true;
                case PlasticMethods.FwdTryExecuteAfterTrigger:
                    methodV0 = PlasticMethodsVersion0.FwdTryExecuteAfterTrigger;
                    return true;
                case PlasticMethods.FwdTryImportPackage:
                    methodV0 = PlasticMethodsVersion0.FwdTryImportPackage;
                    return true;
                case PlasticMethods.FwdTryGetBigPackage:
                    methodV0 = PlasticMethodsVersion0.FwdTryGetBigPackage;
                    return true;
                case PlasticMethods.FwdTrySendBigPackage:
                    methodV0 = PlasticMethodsVersion0.FwdTrySendBigPackage;
                    return true;
                case PlasticMethods.FwdTryReplicationSetObjectData:
                    methodV0 = PlasticMethodsVersion0.FwdTryReplicationSetObjectData;
                    return true;
                case PlasticMethods.FwdTryGetStatus:
                    methodV0 = PlasticMethodsVersion0.FwdTryGetStatus;
                    return true;
                case PlasticMethods.FwdTryCancel:
                    methodV0 = PlasticMethodsVersion0.FwdTryCancel;
                    return true;
                case PlasticMethods.FwdTryFinish:
                    methodV0 = PlasticMethodsVersion0.FwdTryFinish;
                    return true;
                // The seven CloudWorkspaceHandler cases end the list. New members belong before
                // default, in both methods.
                case PlasticMethods.CloudWorkspaceHandlerCreate:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerCreate;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerGetList:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerGetList;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerGetConfig:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerGetConfig;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerSetConfig:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerSetConfig;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerDelete:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerDelete;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerAddMount:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerAddMount;
                    return true;
                case PlasticMethods.CloudWorkspaceHandlerDeleteMount:
                    methodV0 = PlasticMethodsVersion0.CloudWorkspaceHandlerDeleteMount;
                    return true;

                // Reached by any PlasticMethods value without a case, such as an integer cast to
                // the enum that equals no listed member's value. Unknow never gets here, because
                // it has its own case above.
                default:
                    // Writing Unknow satisfies the definite-assignment rule for the out parameter.
                    // It also gives callers the same marker that the explicit Unknow case
                    // produces.
                    methodV0 = PlasticMethodsVersion0.Unknow;
                    // Unmapped values raise no exception; the false result is the only sign that
                    // methodV0 holds no real mapping.
                    return false;
            }
        }
    }
}
