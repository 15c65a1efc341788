/*
 * Declares updating one change of type T, with no result returned.
 */
namespace Codice.Client.BaseCommands
{
    public interface IChangeUpdater<T>
    {
        void UpdateChange(T change);
    }
}
