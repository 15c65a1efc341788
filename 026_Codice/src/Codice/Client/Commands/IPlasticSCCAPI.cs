namespace Codice.Client.Commands
{
    /// <summary>
    /// A small interface for the functionality that the SCC provider needs. This way,
    /// unit tests can implement a "mocked" version of the features. 
    /// </summary>
    public interface IPlasticSCCAPI
    {
        bool IsStackTraceEnabled();

        bool IsReadOnlyFilesPreferenceEnabled();

        void SetReadonlyFilesPreference(bool value);

        /// <summary>
        /// The checkouts list is an out parameter, so an implementation has to assign it on every
        /// path that returns normally.
        /// </summary>
        void Add(string[] paths, AddOptions options, out System.Collections.IList checkouts);
        /// <summary>
        /// Each call hands back a new operation object, so it can be run, cancelled and polled
        /// without touching the others.
        /// </summary>
        Codice.Client.Commands.CheckIn.ICheckinOperation CreateCheckInOperation();

        void Checkout(string[] paths);

        /// <summary>
        /// This is the only call here that takes a WorkspaceInfo, so an implementation cannot infer
        /// the workspace from the paths alone.
        /// </summary>
        void UndoCheckout(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            string[] paths);

        bool NeedsConfiguration();
        Codice.CM.Common.WorkspaceInfo[] GetAllWorkspaces();

        /// <summary>
        /// Merges met during the update go to mergeController, and progress and messages go to
        /// notifier.
        /// </summary>
        IUpdateResult Update(
            string path,
            UpdateFlags flags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier);

        /// <summary>
        /// Used to retrieve a value for a tree view column.
        /// </summary>
        string GetReportLineColumnText(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            object reportLine,
            string columnIdentifier);

        /// <summary>
        /// Checks if a report line is a representation of a file.
        /// </summary>
        bool IsReportLineFile(object line);

        /// <summary>
        /// Selectively updates files in the workspace, using lists of paths. For now, these paths
        /// are assumed to be items that exist in the workspace.
        /// </summary>
        /// <param name="wkInfo">workspace to be updated</param>
        /// <param name="flags">update flags to be applied</param>
        /// <param name="dirs">directory paths to be updated</param>
        /// <param name="files">file paths to be updated</param>
        /// <returns>list of paths that were updated, including sibling dependencies</returns>
        System.Collections.IList SelectiveUpdate(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            UpdateFlags flags,
            System.Collections.IList dirs,
            System.Collections.IList files);
    }
}
