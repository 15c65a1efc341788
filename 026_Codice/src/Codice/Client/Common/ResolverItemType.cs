/*
 * The kind of a resolved item: file, directory or unknown.
 */
namespace Codice.Client.Common
{
    public enum ResolverItemType
    {
        File,
        Directory,
        Unknown
    }
}
