/*
 * A parsed tag: its name, comment, target commit mark and time.
 */
namespace Codice.Client.BaseCommands.FastImport
{
    class Tag
    {
        internal string Name;
        internal string Comment;
        internal int CsetMark = -1;
        internal long UtcTicks;
    }
}
