/*
 * Declares an operation that can be cancelled with Cancel and asked IsCancelled.
 */
namespace Codice.Client.BaseCommands
{
    public interface ICancellableOperation
    {
        bool IsCancelled();
        void Cancel();
    }
}
