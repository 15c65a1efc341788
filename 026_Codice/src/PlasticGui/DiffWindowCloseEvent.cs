/*
 * Callback raised when a diff window closes. It receives the closed diff window and an
 * IRegisterDiffWindows.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public delegate void DiffWindowCloseEvent(IRegisterDiffWindows wkWindow, IDiffWindow diffWindow);
}
