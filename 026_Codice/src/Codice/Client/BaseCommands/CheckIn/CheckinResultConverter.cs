/*
 * Builds a CheckinResult from the check-in input and the workspace operation's result. The changed
 * tree and workspace info are always copied and the changeset list is never null. A null operation
 * result returns just that.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.CheckIn
{
    internal static class CheckinResultConverter
    {
        internal static CheckinResult GetResult(CheckinData ciData, WkCheckInResult opResult)
        {
            CheckinResult result = new CheckinResult();

            result.ChangedTree = ciData.ChangedTree;
            result.wkInfo = ciData.WkInfo;

            result.CreatedChangesets = new List<string>();

            if (opResult == null)
                return result;

            // Requires a non-null CreatedChangeset, since GetResultChangeset calls IndexOf on it.
            result.CreatedChangesets.Add(GetResultChangeset(ciData.RepInfo, opResult.CreatedChangeset));

            result.LastCreatedChangesetId = opResult.CreatedChangesetId;
            result.NewXlinkTarget = opResult.NewXlinkTarget;
            result.AfterServerCheckInTriggerException = opResult.AfterTriggerException;
            result.WkTreeNodes = opResult.WkTreeNodes;

            result.wkInfo = ciData.WkInfo;

            return result;
        }

        static string GetResultChangeset(RepositoryInfo repInfo, string csspec)
        {
            int repIndex = csspec.IndexOf("rep:");

            if (repIndex < 0)
                return csspec;

            // Text before the first "rep:" is kept and everything from it on is replaced by the
            // repository's spec; a spec without "rep:" is returned unchanged.
            return csspec.Substring(0, repIndex) + repInfo.GetRepSpec().ToString();
        }
    }
}
