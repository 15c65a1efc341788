/*
 * Two display layouts: a flat list or a tree.
 */
namespace Codice.CM.Client.Gui
{
    public enum TreeListMode
    {
        List,
        Tree
    }
}
