using System.Collections.Generic;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    /// <summary>
    /// This interface is concerned with the whole view (tree view)
    /// and the IItemsRefreshableView about the contents of the different lists
    /// but must be used as a whole
    /// </summary>
    public interface IExplorerTreeRefreshableView
    {
        /// <summary>
        /// Unlike the IItemsRefreshableView overload, this one also receives the help events, the
        /// help and the panel.
        /// </summary>
        void RefreshAndSelect(
            List<string> paths,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel);
    }
}
