/*
 * Works out which actions the diff view allows for the current selection of diff nodes.
 * BuildFromSelectedNodes passes the list to ProcessSelection, which fills one out flag per action,
 * and then copies those flags and the selection count into a new instance. ProcessSelection begins
 * from what the count alone allows and then checks each node. A node can only clear a flag, never
 * set one again. GetCategoryType reads the change category from each node's parent, and
 * IsOpenAvailableForDifference checks the revision type.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class SelectedDiffsGroupInfo
    {
        public int SelectedItemsCount;
        public bool AllowOpenSelection;
        public bool AllowSaveAsSelection;
        public bool AllowDiffSelection;
        public bool AllowHistorySelection;
        public bool AllowRevertChangesSelection;
        public bool AllowUndeleteSelection;
        public bool AllowUndeleteToSpecifiedPathsSelection;

        /// <summary>
        /// Example: two deleted files give count 2 with open, save-as, diff, history and revert all
        /// false, and both undelete flags true.
        /// </summary>
        public static SelectedDiffsGroupInfo BuildFromSelectedNodes(
            System.Collections.Generic.List<ClientDiffInfo> selectedNodes)
        {
            bool allowOpenSelection;
            bool allowSaveAsSelection;
            bool allowDiffSelection;
            bool allowHistorySelection;
            bool allowRevertChangesSelection;
            bool allowOpenSelectionToSpecifiedPaths;
            bool allowUndeleteToSpecifiedPathsSelection;

            // ProcessSelection sets its undelete flag through the sixth out argument, held here in
            // allowOpenSelectionToSpecifiedPaths, and that value is stored in
            // AllowUndeleteSelection.
            ProcessSelection(selectedNodes,
                out allowOpenSelection,
                out allowSaveAsSelection,
                out allowDiffSelection,
                out allowHistorySelection,
                out allowRevertChangesSelection,
                out allowOpenSelectionToSpecifiedPaths,
                out allowUndeleteToSpecifiedPathsSelection);

            return new SelectedDiffsGroupInfo()
            {
                SelectedItemsCount = selectedNodes.Count,
                AllowOpenSelection = allowOpenSelection,
                AllowSaveAsSelection = allowSaveAsSelection,
                AllowDiffSelection = allowDiffSelection,
                AllowHistorySelection = allowHistorySelection,
                AllowRevertChangesSelection = allowRevertChangesSelection,
                AllowUndeleteSelection = allowOpenSelectionToSpecifiedPaths,
                AllowUndeleteToSpecifiedPathsSelection = allowUndeleteToSpecifiedPathsSelection
            };
        }

        static void ProcessSelection(
            System.Collections.Generic.List<ClientDiffInfo> selectedNodes,
            out bool allowOpenSelection,
            out bool allowSaveAsSelection,
            out bool allowDiffSelection,
            out bool allowHistorySelection,
            out bool allowRevertChangesSelection,
            out bool allowUndeleteSelection,
            out bool allowUndeleteToSpecifiedPathsSelection)
        {
            // An empty selection allows nothing, so no node is inspected.
            if (selectedNodes.Count == 0)
            {
                allowOpenSelection = false;
                allowSaveAsSelection = false;
                allowDiffSelection = false;
                allowHistorySelection = false;
                allowRevertChangesSelection = false;
                allowUndeleteSelection = false;
                allowUndeleteToSpecifiedPathsSelection = false;
                return;
            }

            // Save-as, diff and history need exactly one node. Revert and both undeletes start
            // allowed and stay allowed only if every node agrees.
            allowOpenSelection = selectedNodes.Count > 0;
            allowSaveAsSelection = selectedNodes.Count == 1;
            allowDiffSelection = selectedNodes.Count == 1;
            allowHistorySelection = selectedNodes.Count == 1;
            allowRevertChangesSelection = true;
            allowUndeleteSelection = true;
            allowUndeleteToSpecifiedPathsSelection = true;

            foreach (ClientDiffInfo diff in selectedNodes)
            {
                ChangeCategoryType categoryType = GetCategoryType(diff);

                // Open needs every node to be a text or binary file revision that is not in the
                // Deleted category.
                if (!IsOpenAvailableForDifference(diff.DiffWithMount.Difference) ||
                     categoryType == ChangeCategoryType.Deleted)
                {
                    allowOpenSelection = false;
                }

                // Revert needs every node to be Changed or Merged.
                if (categoryType != ChangeCategoryType.Changed &&
                    categoryType != ChangeCategoryType.Merged)
                {
                    allowRevertChangesSelection = false;
                }

                // Directories clear save-as, revert and diff but leave history alone.
                if (diff.DiffWithMount.Difference.IsDirectory)
                {
                    allowSaveAsSelection = false;
                    allowRevertChangesSelection = false;
                    allowDiffSelection = false;
                }

                // Undelete needs every node to be Deleted, so one non-deleted node turns off both
                // undelete flags.
                if (categoryType != ChangeCategoryType.Deleted)
                {
                    allowUndeleteSelection = false;
                    allowUndeleteToSpecifiedPathsSelection = false;
                }
            }
        }

        static ChangeCategoryType GetCategoryType(ClientDiffInfo clientDiffInfo)
        {
            // The explicit cast assumes each node's parent is a ChangeCategory and throws
            // otherwise.
            ChangeCategory category = (ChangeCategory)clientDiffInfo.GetParent();
            return category.Type;
        }

        static bool IsOpenAvailableForDifference(Difference diff)
        {
            // A difference with no revision info cannot be opened.
            if (diff.RevInfo == null)
                return false;

            return diff.RevInfo.Type == EnumRevisionType.enTextFile ||
                diff.RevInfo.Type == EnumRevisionType.enBinaryFile;
        }
    }
}
