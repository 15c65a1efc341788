/*
 * Switches the workspace window to the checkin view and passes it the selected paths.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Codice.Utils;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public interface ICheckinViewSwitcher
    {
        void ShowCheckinView(List<string> selectedPaths);
    }
}
