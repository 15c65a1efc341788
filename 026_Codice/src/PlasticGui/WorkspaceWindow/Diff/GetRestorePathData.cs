/*
 * Holds a restore path together with the outcome the user picked for it.
 */
namespace PlasticGui.WorkspaceWindow.Diff
{
    public class GetRestorePathData
    {
        public enum ResultType
        {
            OK,
            Skip,
            Cancel
        }

        public readonly string Path;
        /// <summary>
        /// Set by the constructor below; when only a path is given it keeps its default, OK, the
        /// first enum member.
        /// </summary>
        public ResultType Result;

        public GetRestorePathData(string path)
        {
            Path = path;
        }

        public GetRestorePathData(string path, ResultType result)
        {
            Path = path;
            Result = result;
        }
    }
}
