/*
 * Returns the item handler for a given server name.
 */
using Codice.CM.Interfaces;

namespace Codice.Client.Common
{
    public interface IItemHandlerProvider
    {
        IItemHandler GetItemHandler(string server);
    }
}
