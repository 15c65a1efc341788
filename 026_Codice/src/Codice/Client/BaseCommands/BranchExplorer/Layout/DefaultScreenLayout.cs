namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Screen geometry of a branch explorer layout. Subclasses set the extra width and the
    /// rectangle a changeset takes at a position.
    /// </summary>
    internal class DefaultScreenLayout
    {
        internal DefaultScreenLayout(BrExLayout layout)
        {
            mLayout = layout;
        }

        internal BrExRectangle GetRectangle(int x, int y)
        {
            return GetChangesetRectangle(x, y);
        }

        protected virtual int GetExtraWidth()
        {
            return 0;
        }

        protected virtual BrExRectangle GetChangesetRectangle(int x, int y)
        {
            return new BrExRectangle(x, y, CHANGESET_SIZE, CHANGESET_SIZE);
        }

        const int CHANGESET_SIZE = 36;

        protected readonly BrExLayout mLayout;
    }
}
