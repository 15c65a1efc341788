/*
 * Predicate delegate that takes a path and returns a boolean about whether it is controlled.
 */
namespace Codice.Client.Commands
{
    public delegate bool IsControlledDelegate(string path);
}
