/*
 * Three node kinds: Normal, Xlink and Transformed.
 */
namespace Codice.Client.Commands.Xlinks
{
    public enum NodeType
    {
        Normal,
        Xlink,
        Transformed
    }
}
