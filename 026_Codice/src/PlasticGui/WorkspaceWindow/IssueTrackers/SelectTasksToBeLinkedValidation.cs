/*
 * Validates the tasks a user picked or typed before they are linked, loading every task ID from
 * the issue tracker extension and closing the dialog only when all of them resolve.
 * AsyncValidation first merges the selected tasks' IDs with the typed IDs into one list without
 * duplicates, then runs the load through a modal waiter. The waiter's two delegates share the
 * taskLoadResult local: the first assigns it, and the second reads it to pick among an exception
 * message, an unknown-ID message or closing the dialog. The caller's tasksToBeLinked list is
 * filled only when the load has no errors.
 */
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;
using Codice.CM.Client.Gui;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public static class SelectTasksToBeLinkedValidation
    {
        public static void AsyncValidation(
            List<PlasticTask> currentlySelectedTasks,
            List<string> taskIds,
            List<PlasticTask> tasksToBeLinked,
            IPlasticIssueTrackerExtension extension,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            List<string> taskIdsToBeLinked = GetTaskIdsToBeLinked(
                currentlySelectedTasks, taskIds);

            // With nothing selected and nothing typed there is nothing to check, so the dialog
            // closes without showing progress or calling the extension.
            if (taskIdsToBeLinked.Count == 0)
            {
                dialog.CloseDialog();
                return;
            }

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.Validating));

            TaskLoadResult taskLoadResult = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(/*threadOperationDelegate*/ delegate
            {
                // If LoadTasks throws, taskLoadResult stays null. The after-operation delegate
                // avoids reading it by checking waiter.Exception first.
                taskLoadResult = new TaskLoadResult(extension.LoadTasks(taskIdsToBeLinked));

                // A partial result is never appended, so tasksToBeLinked is either untouched or
                // holds every loaded task.
                if (taskLoadResult.HasErrors)
                    return;

                tasksToBeLinked.AddRange(taskLoadResult.LoadedTasks);
            },
            /*afterOperationDelegate*/ delegate
            {
                // Progress is hidden before any branch so that it is never left showing on the
                // error paths.
                progressControls.HideProgress();

                if (waiter.Exception != null)
                {
                    progressControls.ShowError(ExceptionsHandler.GetCorrectExceptionMessage(
                        waiter.Exception));
                    return;
                }

                // The dialog stays open on this path, so the user can correct the typed IDs and
                // try again.
                if (taskLoadResult.HasErrors)
                {
                    progressControls.ShowError(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.UnknownTaskIdsInManualEntry));
                    return;
                }

                dialog.CloseDialog();
            });
        }

        /// <summary>
        /// Builds the list in first-seen order: the selected tasks' IDs come first, then the typed
        /// IDs, and repeats are skipped. For example, selected IDs [A, B] and typed IDs [B, C] give
        /// [A, B, C]. The duplicate check is a linear List.Contains on each add.
        /// </summary>
        private static List<string> GetTaskIdsToBeLinked(
            List<PlasticTask> selectedTasks,
            List<string> taskIds)
        {
            List<string> totalTaskIds = new List<string>();

            foreach (string taskId in TaskIdParser.GetTaskIdList(selectedTasks))
            {
                if (totalTaskIds.Contains(taskId))
                    continue;

                totalTaskIds.Add(taskId);
            }

            foreach (string taskId in taskIds)
            {
                if (totalTaskIds.Contains(taskId))
                    continue;

                totalTaskIds.Add(taskId);
            }

            return totalTaskIds;
        }

        /// <summary>
        /// Wraps the extension's load result so that a failed load can be told apart from a usable
        /// one.
        /// </summary>
        class TaskLoadResult
        {
            internal readonly bool HasErrors;
            internal readonly List<PlasticTask> LoadedTasks;

            internal TaskLoadResult(List<PlasticTask> loadedTasks)
            {
                LoadedTasks = loadedTasks;
                // A null list or any null entry counts as an error. For example, [t1, null] gives
                // HasErrors true, while an empty list gives false.
                HasErrors = loadedTasks == null || loadedTasks.Contains(null);
            }
        }
    }
}
