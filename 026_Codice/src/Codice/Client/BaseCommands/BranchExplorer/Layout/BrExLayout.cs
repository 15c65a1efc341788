using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Where each changeset of the explorer is drawn, by changeset Guid, and the size of the
    /// whole drawing (a rectangle at 0, 0).
    /// </summary>
    public class BrExLayout
    {
        public BrExRectangle Size { get; internal set; }

        public Dictionary<Guid, BrExRectangle> ChangesetRectangles { get { return mChangesetRectangles; } }

        readonly Dictionary<Guid, BrExRectangle> mChangesetRectangles = new Dictionary<Guid, BrExRectangle>();
    }
}
