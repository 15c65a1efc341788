/*
 * Three xlink kinds: None, ReadOnly and Writable.
 */
namespace Codice.Client.Commands.Xlinks
{
    public enum XlinkKind
    {
        None,
        ReadOnly,
        Writable
    }
}
