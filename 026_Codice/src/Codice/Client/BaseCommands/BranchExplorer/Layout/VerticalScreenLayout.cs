/*
 * Screen layout with no extra width that places each changeset in a 36 by 36 rectangle. Because
 * the maximum size and the size are both 36, the offset is (36 - 36) / 2 = 0, so the rectangle
 * starts exactly at (x, y).
 */
namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    internal class VerticalScreenLayout : DefaultScreenLayout
    {
        public VerticalScreenLayout(BrExLayout layout)
            : base(layout)
        {
        }

        protected override int GetExtraWidth()
        {
            return 0;
        }

        protected override BrExRectangle GetChangesetRectangle(int x, int y)
        {
            int changesetmaxsize = 36;
            int changesetsize = 36;
            int changesetoffset = (changesetmaxsize - changesetsize) / 2;

            int start_x = x + changesetoffset;
            int start_y = y - changesetoffset;

            return new BrExRectangle(start_x, start_y, changesetmaxsize, changesetsize);
        }
    }
}
