/*
 * Builds and shows delete confirmation questions for generic objects, branches, labels and a code
 * review, returning the answer from GuiMessage.ShowQuestion. The typed alerts turn their items
 * into an array of names and a lowercase localized type word. They then share
 * CreateDeleteConfirmationMessage, which writes a header with the count, a blank line, a numbered
 * list capped at MAX_ITEMS_TO_SHOW, and a trailing line for the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Unix;


using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace PlasticGui
{
    public static class DeleteObjectsAlert
    {
        public static bool ShowAlert(int count)
        {
            // Only a count of exactly 1 uses the singular text. A count of 0 or anything above 1
            // uses the plural text with the count.
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmDeleteTitle),
                count == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsSingular) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsPlural, count),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
        }

        public static bool ShowBranchAlert(IList<BranchInfo> branchesToDelete)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmDeleteTitle),
                BuildDeleteBranchConfirmationMessage(branchesToDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
        }

        public static bool ShowLabelsAlert(IList<MarkerExtendedInfo> labelsToDelete)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmDeleteTitle),
                BuildDeleteLabelConfirmationMessage(labelsToDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
        }

        public static bool ShowReviewsAlert(ReviewInfo reviewsToDelete)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfirmDeleteTitle),
                BuildDeleteReviewConfirmationMessage(reviewsToDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)); ;
        }

        public static string CreateDeleteConfirmationMessage(string[] itemNames,
            string stringType)
        {
            System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder();

            messageBuilder.AppendLine(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteConfirmationMessage) +
                " " + itemNames.Length + " " + stringType + ":");

            messageBuilder.AppendLine();

            // Example: 13 names list entries 1 to 10, then the and-another line receives 13 - 10 =
            // 3. With 4 names all are listed and no extra line is added.
            int countItemsInMessageBox = System.Math.Min(itemNames.Length,
                MAX_ITEMS_TO_SHOW);

            for (int i = 0; i < countItemsInMessageBox; ++i)
            {
                // Numbering starts at 1, and each line is indented by one space.
                messageBuilder.AppendLine(" " + (i + 1) + ". " + itemNames[i]);
            }

            if (itemNames.Length > MAX_ITEMS_TO_SHOW)
            {
                messageBuilder.AppendLine(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AndAnotherObjects, itemNames.Length - MAX_ITEMS_TO_SHOW));
            }

            return messageBuilder.ToString();
        }

        static string BuildDeleteBranchConfirmationMessage(IList<BranchInfo> branchToDelete)
        {
            // The plural word is used only for more than one branch. A single branch, or an empty
            // list, gets the singular word.
            string stringType = branchToDelete.Count > 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.Branches).ToLower() :
                PlasticLocalization.GetString(PlasticLocalization.Name.Branch).ToLower();

            string[] deletedBranches = branchToDelete.Select(x => x.Name).ToArray();
            return CreateDeleteConfirmationMessage(deletedBranches, stringType);
        }

        static string BuildDeleteLabelConfirmationMessage(
            IList<MarkerExtendedInfo> labelsToDelete)
        {
            string stringType = labelsToDelete.Count > 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.Labels).ToLower() :
                PlasticLocalization.GetString(PlasticLocalization.Name.Label).ToLower();

            // Labels follow the same rule as branches: only more than one label gives the plural
            // word.
            string[] deletedLabels = labelsToDelete.Select(x => x.Name).ToArray();
            return CreateDeleteConfirmationMessage(deletedLabels, stringType);
        }

        static string BuildDeleteReviewConfirmationMessage(ReviewInfo reviewToDelete)
        {
            string stringType =  PlasticLocalization.GetString(
                PlasticLocalization.Name.CodeReview).ToLower();

            // A review is always reported as one item named by its title, with the singular type
            // word.
            return CreateDeleteConfirmationMessage(
                new string[] { reviewToDelete.Title }, stringType);
        }

        /// <summary>
        /// Caps how many names are listed before the remainder is summarised as a count.
        /// </summary>
        static int MAX_ITEMS_TO_SHOW = 10;
    }
}
