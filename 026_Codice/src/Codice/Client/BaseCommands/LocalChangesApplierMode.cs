/*
 * Three modes, Standard, IgnoreFailedCOs and TmChangesToUndo; with no values set they are 0, 1 and
 * 2.
 */
namespace Codice.Client.BaseCommands
{
    public enum LocalChangesApplierMode
    {
        Standard,
        IgnoreFailedCOs,
        TmChangesToUndo
    }
}
