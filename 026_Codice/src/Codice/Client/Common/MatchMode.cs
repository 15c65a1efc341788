/*
 * Internal choice of how matching is done: default, exact, or by extension.
 */
namespace Codice.Client.Common
{
    internal enum MatchMode
    {
        Default,
        Exact,
        Extension
    }
}
