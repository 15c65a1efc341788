/*
 * Lets other components make the workspace explorer view leave configuration mode or switch its
 * view mode.
 */
using System.Windows.Forms;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.LogWrapper;
using Codice.Utils;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public interface IWorkspaceExplorerView
    {
        void ExitConfigurationMode();
        /// <summary>
        /// IExplorerViewMenuOperations declares a SwitchViewMode of the same name, so a menu
        /// handler can pass the call on to this one.
        /// </summary>
        void SwitchViewMode();
    }
}
