/*
 * Shared shelve logic for the shelveset subcommands: creating, deleting and applying shelves. A
 * shelve is stored as a changeset with a negative id, so shelve 7 is read and deleted as changeset
 * -7. Create runs a shelve check-in and prints either the full result tree or only the new shelve
 * spec. Delete and Apply first parse the shelve spec. Apply then turns the shelve into a forced
 * cherry-pick merge source and runs it through MergeCmd against the workspace's pending-changes
 * tree.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Commands.CheckIn;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Merge;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public static class Shelveset
    {
        internal static void Create(
            CheckinParams ciParams,
            ICmdNotifier notifier,
            bool bPrintJustRootSpecCreated)
        {
            // In summary mode no notifier is passed, so the shelve runs silently and the single
            // spec line below is the only output.
            CheckinResult result = ShelvesetCommon.RunShelveOperation(
                ciParams, bPrintJustRootSpecCreated ? null : notifier);

            if (bPrintJustRootSpecCreated)
            {
                // The created id is negative, so Math.Abs gives the shelve number: an id of -12
                // prints "sh:12@" followed by the repository spec.
                string seq = string.Format("{0}{1}@{2}", "sh:",
                    Math.Abs(result.LastCreatedChangesetId), result.RepSpec);

                notifier.NotifyRawMessage(seq, "SHELVE", seq);
                return;
            }

            CheckinNodePrinter checkinPrinter = new CheckinNodePrinter(notifier);
            checkinPrinter.PrintResults(result.ChangedTree, result.wkInfo);

            // Every created shelve is listed on its own line, both in the localized message and in
            // the raw payload.
            string createdChangesets = string.Join(Environment.NewLine, result.CreatedChangesets.ToArray());

            if (notifier != null)
                notifier.NotifyRawMessage(
                    string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CreatedShelveNumber),createdChangesets),
                    "SHELVE", createdChangesets);
        }

        internal static int Delete(string shelveSpecString, RepositoryInfo currentRepInfo)
        {
            ShelveSpec shelveSpec = GetShelveSpec(shelveSpecString);

            // A repository named in the spec takes precedence over the caller's current
            // repository.
            if (shelveSpec.repSpec != null)
                currentRepInfo = new Common.SpecResolver().GetRepInfo(shelveSpec.repSpec);

            return ShelvesetCommon.Delete(currentRepInfo, shelveSpec.shNumber) ?
                (int)BaseCommandsExitCode.Success : (int)BaseCommandsExitCode.Error;
        }

        internal static int Apply(
            WorkspaceInfo wkInfo,
            string shelveSpecString,
            RepositoryInfo repInfo,
            MergeResolutionOptions resolutionOptions,
            string mountPath,
            bool bPreviewOnly,
            List<string> pathsToApply,
            BaseConsoleCmd cmd)
        {
            MountPointWithPath mountPointWithPath = GetMountPointForRep.Get(
                wkInfo, repInfo, mountPath, CmConnection.Get().GetWorkspaceTreeHandler());

            ShelveSpec shelveSpec = GetShelveSpec(shelveSpecString);

            // Unlike Delete, Apply does not switch repository. A spec naming another repository is
            // refused rather than resolved.
            if (shelveSpec.repSpec != null && !shelveSpec.repSpec.Equals(repInfo.GetRepSpec()))
                throw new CmException("CANT_RESTORE_IN_DIFFERENT_REP");

            ChangesetInfo shelyvesetInfo = GetChangesetInfoFromShelvesetId(
                repInfo, shelveSpec.shNumber);

            MergeSource mergeSource = GetMergeSourceFromShelve(repInfo, shelyvesetInfo);

            MergeCmd mergeCmd = new MergeCmd();
            // The merge command reuses the caller's printer and reader, so its output and any
            // prompts go through the same console.
            mergeCmd.CopyConsolePrinter(cmd);
            mergeCmd.CopyConsoleReader(cmd);

            mergeCmd.ApplyShelve(
                wkInfo,
                mergeSource,
                mountPointWithPath,
                CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo),
                BuildMerge.ProgressForShelve(wkInfo),
                resolutionOptions,
                bPreviewOnly,
                pathsToApply);

            return (int)BaseCommandsExitCode.Success;
        }

        /// <summary>
        /// Maps a positive shelve number to its negative changeset id, for example 5 to -5. It
        /// throws if the server returns no changeset for that id, so a non-null result is
        /// guaranteed.
        /// </summary>
        public static ChangesetInfo GetChangesetInfoFromShelvesetId(
            RepositoryInfo repInfo, long shelveId)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            long shelveChangesetId = -shelveId;
            
            ChangesetInfo changesetInfo = itemHandler.GetChangesetInfo(repInfo.Id, shelveChangesetId);

            if (changesetInfo == null)
                throw new CmException("SHELVE_DOESNTEXIST", shelveId);

            return changesetInfo;
        }

        public static MergeSource GetMergeSourceFromShelve(
            RepositoryInfo repInfo, ChangesetInfo shelveInfo)
        {
            MergeSource result = new MergeSource();
            result.repInfo = repInfo;
            // The changeset id here is the negative shelve id, so the merge reads the shelve's
            // content.
            result.srcCsetId = shelveInfo.ChangesetId;
            result.mergeOptions |= MergeOptions.Cherrypick;
            result.mergeOptions |= MergeOptions.Forced;
            return result;
        }

        /// <summary>
        /// A null result from the spec generator is reported as the shelve-id-must-be-positive
        /// error.
        /// </summary>
        public static ShelveSpec GetShelveSpec(string spec)
        {
            SpecGenerator gen = new SpecGenerator();

            ShelveSpec shelveSpec = gen.GenShelveSpec(false, spec);

            if (shelveSpec == null) {
                throw new CmClientException("SHELVE_ID_GREATER_THAN_ZERO");
            }

            return shelveSpec;
        }
    }
}
