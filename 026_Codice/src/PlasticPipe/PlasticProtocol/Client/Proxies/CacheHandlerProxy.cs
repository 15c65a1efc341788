/*
 * Forwards one cache data request. GetObjectsData packs the repository info, revision ids, data
 * types and segments into one message, invokes GetObjectsDataFromCacheHandler on the stored
 * server, and returns the DataPacket carried in the response.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class CacheHandlerProxy : ICacheHandler, IPlasticProtocolProxy
    {
        public CacheHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// All four inputs are sent as given; nothing here checks that types and segments line up
        /// with revIds.
        /// </summary>
        DataPacket ICacheHandler.GetObjectsData(RepositoryInfo repInfo, LongArray revIds, EnumDataType[] types, ULongArray segments)
        {
            GetObjectsDataFromCacheHandlerMessage request = new GetObjectsDataFromCacheHandlerMessage();
            request.RepInfo = repInfo;
            request.RevIds = revIds;
            request.Types = types;
            request.Segments = segments;
            DataPacketMessage response = new DataPacketMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetObjectsDataFromCacheHandler, request, response);

            return response.DataPacket;
        }

        /// <summary>
        /// Exposes the invoker for code that sees only the IPlasticProtocolProxy view.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
