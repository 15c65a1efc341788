/*
 * Four ways of comparing text: ignore line endings, ignore whitespace, ignore both, or ignore
 * neither.
 */
namespace Codice.CM.Client.Differences
{
    public enum ComparisonMethodTypes
    {
        IgnoreEol,
        IgnoreWhiteSpaces,
        IgnoreEolWhiteSpaces,
        NotIgnore
    }
}
