/*
 * Carries everything a diff window needs: the workspace and repository, the window that registers
 * diff windows, the source and destination objects, and the title, metadata and comment text to
 * show. Instances are created by the parameter builder, which leaves Destination null when a
 * single branch, changeset or shelve is diffed.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffWindowParameters
    {
        public WorkspaceInfo WkInfo;
        public RepositorySpec RepSpec;
        public IRegisterDiffWindows WorkspaceWindow;

        public RepObjectInfo Source;
        public RepObjectInfo Destination;

        public string Title;
        public string Metadata;
        public string Comment;

        internal DiffWindowParameters(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            RepObjectInfo source,
            RepObjectInfo destination,
            string title,
            string metadata,
            string comment)
        {
            WkInfo = wkInfo;
            RepSpec = repSpec;
            WorkspaceWindow = workspaceWindow;

            Source = source;
            Destination = destination;

            Title = title;
            Metadata = metadata;
            Comment = comment;
        }
    }
}
