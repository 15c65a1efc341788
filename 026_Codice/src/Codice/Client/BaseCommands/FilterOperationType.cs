/*
 * Operations a filter request can ask for; adding is the only one.
 */
namespace Codice.Client.BaseCommands
{
    public enum FilterOperationType
    {
        Add
    }
}
