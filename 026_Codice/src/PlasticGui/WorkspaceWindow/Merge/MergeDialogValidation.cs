/*
 * Checks a typed ancestor changeset on a modal background waiter. On success it stores the
 * ancestor into the dialog parameters and closes the dialog; on failure it shows the exception and
 * leaves the dialog open. The second class builds text for the merge explanation: changeset
 * labels, and contributor captions chosen from role flags.
 */
using System;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common.Serialization;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeDialogValidation
    {
        /// <summary>
        /// Progress is shown before the background work starts. The completion callback hides it
        /// before checking for errors, so it is hidden on both paths. AncestorSpec is written from
        /// the background delegate, so it is already set when CloseDialog runs.
        /// </summary>
        public static void AsyncValidation(
            MergeDialogParameters parameters,
            string ancestor,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.Validating));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    // The repository info is needed to look up the changeset by number in the
                    // right repository.
                    RepositoryInfo repInfo = Plastic.API.GetRepositoryInfo(
                        parameters.RepositorySpec);

                    parameters.AncestorSpec = GetManualAncestor(
                        ancestor, repInfo);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    dialog.CloseDialog();
                });
        }

        /// <summary>
        /// Parses the text as a changeset spec and then asks the server for that changeset. Text
        /// that does not parse, or a number the repository does not have, goes to
        /// ExceptIncorrectSpec. Any exception raised here becomes waiter.Exception in
        /// AsyncValidation, which displays it instead of closing the dialog.
        /// </summary>
        static ChangesetSpec GetManualAncestor(
            string ancestor,
            RepositoryInfo repInfo)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            ChangesetSpec changesetSpec = specGenerator.GenChangesetSpec(
                false, ancestor);

            if (changesetSpec == null)
                specGenerator.ExceptIncorrectSpec(ancestor);

            ChangesetInfo changesetInfo = Plastic.API.GetChangesetInfoFromId(
                repInfo, changesetSpec.csNumber);

            if (changesetInfo == null)
                specGenerator.ExceptIncorrectSpec(ancestor);

            return changesetSpec;
        }
    }

    public static class MergeExplanationTextBuilder
    {
        /// <summary>
        /// With a contributor text "X" and csetId 42, this returns "X - cs:42".
        /// </summary>
        public static string GetChangesetLabel(
            PlasticLocalization.Name contributorKey,
            long csetId)
        {
            return string.Format("{0} - cs:{1}",
                PlasticLocalization.GetString(contributorKey), csetId);
        }

        /// <summary>
        /// True for None and for exactly one of Base, Destination or Source. A combined flag value
        /// such as Base | Source is not in the list and gives false.
        /// </summary>
        public static bool HasSingleRole(ContributorRole role)
        {
            return 
                role == ContributorRole.None ||
                role == ContributorRole.Base ||
                role == ContributorRole.Destination ||
                role == ContributorRole.Source;
        }

        /// <summary>
        /// Flags are tested in the order Base, Source, Destination, so a combined role takes the
        /// first match. For example, Source | Destination gets the source caption. A role with none
        /// of the three flags gets an empty string.
        /// </summary>
        public static string GetContributorCaption(
            ContributorRole contributor)
        {
            if ((contributor & ContributorRole.Base) == ContributorRole.Base)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BaseContributor);

            if ((contributor & ContributorRole.Source) == ContributorRole.Source)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.SrcContributor);

            if ((contributor & ContributorRole.Destination) == ContributorRole.Destination)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DstContributor);

            return string.Empty;
        }
    }
}
