/*
 * Kinds of file content a file type setting can resolve to, with Unknown for anything
 * unrecognized.
 */
namespace Codice.Client.BaseCommands
{
    public enum FileType
    {
        Unknown,
        Text,
        Binary
    }
}
