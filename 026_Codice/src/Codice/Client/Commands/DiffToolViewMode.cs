/*
 * An enum with no named members; its default value is zero.
 */
namespace Codice.Client.Commands
{
    public enum DiffToolViewMode
    {

    }
}
