/*
 * Read access to diff text: the whole text, the line count, a range of lines, and each line with
 * or without its terminator.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public interface IDiffContent
    {
        string Text { get; }

        int NumLines { get; }

        string GetTextRange(int initialLine, int endLine);

        string GetLineText(int line);
        string GetLineTerminator(int line);

        string GetLineTextIncludingLineTerminator(int line);
    }
}
