using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Prints a layout: first its size, then one line per changeset with its Guid and rectangle.
    /// </summary>
    public class SerializedExplorerLayout
    {
        public SerializedExplorerLayout(BrExLayout layout, BrExRectangle size)
        {
            mLayout = layout;
            mSize = size;
        }

        public void Serialize(LayoutPrinter printer)
        {
            printer.WriteLine(string.Format("size {0} {1}", mSize.Width, mSize.Height));

            foreach (KeyValuePair<Guid, BrExRectangle> pair in mLayout.ChangesetRectangles)
            {
                printer.WriteLine(string.Format("cset {0} {1} {2} {3} {4}",
                    pair.Key, pair.Value.X, pair.Value.Y, pair.Value.Width, pair.Value.Height));
            }
        }

        readonly BrExLayout mLayout;
        readonly BrExRectangle mSize;
    }
}
