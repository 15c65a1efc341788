/*
 * Opens a new server connection for HostConnectionPool when it has no live idle one.
 */
namespace PlasticPipe.Client
{
    public interface IConnectionCreator
    {
        IClientConnection CreateConnection(
            PlasticServer plasticServer,
            HostConnectionPool pool,
            int connTimeoutMillisec);
    }
}
