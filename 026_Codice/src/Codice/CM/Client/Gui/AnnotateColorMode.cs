/*
 * Annotations are colored either by date or by author.
 */
namespace Codice.CM.Client.Gui
{
    public enum AnnotateColorMode
    {
        ColorByDate,
        ColorByAuthor
    }
}
