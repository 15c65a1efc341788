/*
 * An immutable position and size, used both for a changeset's place in a layout and for the size
 * of the whole drawing.
 */
namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    public class BrExRectangle
    {
        public BrExRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public readonly int X;
        public readonly int Y;
        public readonly int Width;
        public readonly int Height;
    }
}
