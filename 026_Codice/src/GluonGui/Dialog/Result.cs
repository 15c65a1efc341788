/*
 * The outcome of a dialog. Ok is the first member, so it is the zero default.
 */
namespace GluonGui.Dialog
{
    public enum Result
    {
        Ok,
        Cancel
    }
}
