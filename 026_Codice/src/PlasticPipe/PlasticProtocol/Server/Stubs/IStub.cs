/*
 * Declares handlers that say whether they take a protocol method and turn that method and a binary
 * reader into a network message.
 */
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    public interface IStub
    {
        bool Handles(PlasticMethods method);

        INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished);
    }

    public interface IStubReadFinished
    {
        /// <summary>
        /// Implementations call this to signal that reading from the reader has finished.
        /// </summary>
        void Notify();
    }
}
