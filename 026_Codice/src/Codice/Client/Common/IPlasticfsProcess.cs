/*
 * Offers one query: whether the associated process is running.
 */
namespace Codice.Client.Common
{
    public interface IPlasticfsProcess
    {
        bool IsRunning();
    }
}
