/*
 * Asks the server to dry-run a checkin of the head changed tree and turns the outcome into an
 * ErrorType. CheckPermissions serializes ciTree.HeadChgTree and builds a TryCheckinSource from the
 * comment, the loaded head changeset and one GameUI pending merge link. It then calls TryCheckIn
 * on the item handler for the repository's server. Merge-needed and "CS_NOT_FOUND" failures become
 * OutOfDateHead. CheckTryCheckinResult sorts the per-item exceptions; when errors may be ignored,
 * it records path-security failures in the IgnoredChanges and ignoredErrors list that the caller
 * passes in.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.GameUI.Checkin
{
    internal static class CheckinPermissionsChecker
    {
        /// <summary>
        /// Result of a permission check. None means nothing was reported that the caller must act
        /// on.
        /// </summary>
        internal enum ErrorType
        {
            None,
            OutOfDateHead,
            NotAllowedChanges
        }

        /// <summary>
        /// Returns None, OutOfDateHead or NotAllowedChanges. Any other CmException propagates, and
        /// so does any per-item exception when bIgnoreErrors is false. When NotAllowedChanges comes
        /// back, ignoredChanges and ignoredErrors already hold the rejected items.
        /// </summary>
        internal static ErrorType CheckPermissions(
            CheckinTree ciTree,
            string comment,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            CheckinChangesFinder localChgFinder)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(ciTree.RepInfo.Server);

            SerializedTreeChangedNode serializedChgTree =
                new SerializedTreeChangedNode(ciTree.RepInfo.Id, ciTree.HeadChgTree, true);

            TryCheckinSource tryCheckinSource = BuildTryCheckinSource(ciTree.HeadChangeset, comment);

            try
            {
                CheckinException[] exceptions = itemHandler.TryCheckIn(
                    ciTree.RepInfo.Id, ciTree.GetBranchId(), serializedChgTree, tryCheckinSource);

                return CheckTryCheckinResult(
                    ciTree.Mount.Id, exceptions, ignoredChanges, bIgnoreErrors, ignoredErrors, localChgFinder);
            }
            catch (CmMergeNeededException)
            {
                return ErrorType.OutOfDateHead;
            }
            catch (CmException e)
            {
                // A missing changeset reported for the whole request is classed as a stale head,
                // the same as a merge-needed failure.
                if (e.KeyMessage == "CS_NOT_FOUND")
                    return ErrorType.OutOfDateHead;
                
                throw;
            }
        }

        static TryCheckinSource BuildTryCheckinSource(long headCset, string comment)
        {
            TryCheckinSource source = new TryCheckinSource();
            source.comment = comment;
            source.loadedChangesetId = headCset;
            source.bCheckChanged = false;
            // The only merge link has -1 for both ids and MergeFromCodiceGameUI as its merge type.
            source.pendingMergeLinks = BuildGameUIFlagToAvoidTryCheckinChecks();

            return source;
        }

        static SerializedPendingMergeLinks BuildGameUIFlagToAvoidTryCheckinChecks()
        {
            PendingMergeLink link = new PendingMergeLink(-1, -1, MergeType.MergeFromCodiceGameUI);
            return new SerializedPendingMergeLinks(new PendingMergeLink[] { link });
        }

        static ErrorType CheckTryCheckinResult(
            MountPointId mountId,
            CheckinException[] exceptions,
            IgnoredChanges ignoredChanges,
            bool bIgnoreErrors,
            List<ItemError> ignoredErrors,
            CheckinChangesFinder localChgFinder)
        {
            ErrorType result = ErrorType.None;

            // A null or empty array means the dry run reported nothing, so the result is None.
            if (exceptions == null || exceptions.Length == 0)
                return result;

            foreach (CheckinException e in exceptions)
            {
                // Same-data reports are skipped even when errors are not ignored, so they never
                // abort the check.
                if (e.Exception.KeyMessage == "CANT_CHECKIN_SAME_DATA")
                    continue;

                // Without bIgnoreErrors the first remaining exception aborts. For example,
                // [CANT_CHECKIN_SAME_DATA, path security] skips the first entry and throws the
                // second.
                if (!bIgnoreErrors)
                    throw e.Exception;

                if (e.Exception is CmPathSecurityException)
                {
                    // The item is ignored only in this mount, so the same item mounted elsewhere
                    // stays in the checkin.
                    ignoredChanges.AddIgnoredItem(mountId, e.ItemId);

                    ignoredErrors.Add(
                        new ItemError(localChgFinder.GetChangeCmPath(mountId, e.ItemId), e.Exception));

                    // ErrorType is not a flags enum; a not-allowed change replaces any earlier
                    // stale-head result.
                    result = ErrorType.NotAllowedChanges;
                    continue;
                }

                if (IsNotValidHeadException(e.Exception))
                {
                    // This only upgrades from None, so an earlier NotAllowedChanges is kept. For
                    // example, [path security, CS_NOT_FOUND] gives NotAllowedChanges, while
                    // [CS_NOT_FOUND] alone gives OutOfDateHead.
                    if (result == ErrorType.None)
                        result = ErrorType.OutOfDateHead;

                    continue;
                }

                // Any other exception type is thrown even when bIgnoreErrors is true.
                throw e.Exception;
            }

            return result;
        }

        /// <summary>
        /// Applies the same stale-head criteria as the catch clauses in CheckPermissions, here to
        /// per-item exceptions.
        /// </summary>
        static bool IsNotValidHeadException(CmException ex)
        {
            return ex.KeyMessage == "CS_NOT_FOUND"
                || ex is CmMergeNeededException;
        }
    }
}
