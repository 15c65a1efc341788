/*
 * Serves one protocol method, GetObjectsDataFromCacheHandler: it deserializes the request, calls
 * finished.Notify(), asks the ICacheHandler for object data and returns it wrapped in a
 * DataPacketMessage.
 */
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    class CacheHandlerStub : IStub
    {
        internal CacheHandlerStub(ICacheHandler handler)
        {
            mCacheHandler = handler;
        }

        /// <summary>
        /// This stub has no MethodRange. It matches a single enum value, so its routing does not
        /// depend on the enum order.
        /// </summary>
        public bool Handles(PlasticMethods method)
        {
            return method == PlasticMethods.GetObjectsDataFromCacheHandler;
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            switch (method)
            {
            case PlasticMethods.GetObjectsDataFromCacheHandler:
                return GetObjectsData(reader, finished);
            }

            // Reached for any method other than the one this stub handles.
            return null;
        }

        INetworkMessage GetObjectsData(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetObjectsDataFromCacheHandlerMessage message = new GetObjectsDataFromCacheHandlerMessage();
            message.Deserialize(reader);

            finished.Notify();

            // The repository info, revision ids, types and segments are passed to the handler as
            // they were read from the request.
            DataPacket dataPacket = mCacheHandler.GetObjectsData(message.RepInfo, message.RevIds, message.Types, message.Segments);

            return new DataPacketMessage { DataPacket = dataPacket };
        }

        ICacheHandler mCacheHandler;
    }
}
