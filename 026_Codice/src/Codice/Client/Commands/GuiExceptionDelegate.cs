using System;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Tells the GUI about an error of one item of an operation.
    /// </summary>
    public delegate void GuiExceptionDelegate(Exception exception);
}
