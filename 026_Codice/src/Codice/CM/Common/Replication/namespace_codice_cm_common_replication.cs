/*
 * Declares serializable enums for the SEID translation mode and for the stages a replication
 * reports, with fetch stages numbered from 0, push stages from 20 and the abandoned, error and
 * finished values from 50.
 */
using System;

namespace Codice.CM.Common.Replication
{
    //
    // Enum Definitions
    //
    [Serializable]
    public enum EnumReplicationSEIDTranslationMode
    {
        estmCopy = 0,
        estmTranslateByName = 1,
        estmUseTranslationTable = 2
    }

    [Serializable]
    public enum EnumReplicationStatus
    {
        OperationStartingFetch = 0,
        /// <summary>
        /// Implicit values: CalculatingInitialChangeset is 1 and FetchingRevisions 2, and 3 is
        /// skipped because FetchingBranches is set to 4.
        /// </summary>
        CalculatingInitialChangeset,
        FetchingRevisions,
        FetchingBranches = 4,
        FetchingItems,
        FetchingLabels,
        FetchingLinks,
        FetchingChildren,
        FetchingChangeSets,
        FetchingMoveRealizations = 11,
        FetchingReviews,
        FetchingAttributes,
        FetchingACLs,
        FetchingReferences,
        FetchingSEIDs,
        /// <summary>
        /// FetchingFinished comes out as 17, and 10 has no member.
        /// </summary>
        FetchingFinished,
        OperationStartingPush = 20,
        ReconcilingObjects,
        PushingReferences,
        ReconcilingACLs,
        PushingBranches,
        PushingItems,
        PushingLinks,
        PushingLabels,
        PushingAttributes,
        ProcessingBranches,
        PushingChangeSets,
        PushingRevisions,
        /// <summary>
        /// PushingRevisions is 31, so 32 is skipped; PushingChildren is 34 and 35 is skipped before
        /// PushingACLs.
        /// </summary>
        PushingMoveRealizations = 33,
        PushingChildren,
        PushingACLs = 36,
        PushingFinished,
        IntroducingData,
        DataWritten,
        /// <summary>
        /// Error is 51 and OperationFinished 52.
        /// </summary>
        OperationAbandoned = 50,
        Error,
        OperationFinished        
    }
}
