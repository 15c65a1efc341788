/*
 * Diff window calls: register a close callback, unregister it with no argument, and update the
 * window from new parameters.
 */
using System.Windows.Forms;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui
{
    public interface IDiffWindow
    {
        void RegisterCloseEvent(DiffWindowCloseEvent windowClosed);

        void UnregisterCloseEvent();

        void Update(DiffWindowParameters parameters);
    }
}
