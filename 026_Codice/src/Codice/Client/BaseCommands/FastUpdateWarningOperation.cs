/*
 * Kinds of operation a fast update warning can name; move warnings also carry a source path.
 */
namespace Codice.Client.BaseCommands
{
    public enum FastUpdateWarningOperation
    {
        Add,
        Change,
        Delete,
        Move
    }
}
