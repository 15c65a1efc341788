using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Update
{
    /// <summary>
    /// Shows the report lines that an update of the workspace left; the GUI implements it.
    /// </summary>
    public interface IUpdateReport
    {
        void Show(WorkspaceInfo wkInfo, IList reportLines);
    }
}
