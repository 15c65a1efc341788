/*
 * Carries out marker operations for a client by packing each call's arguments into a request
 * message. The request is sent with the stored server and a method identifier through the injected
 * invoker, and the result is read from a response message that Invoke is expected to fill. Queries
 * return a field of that response, while delete, rename and marking a changeset pass a VoidMessage
 * and return nothing. No method checks its inputs or caches results, so every call makes one round
 * trip and any exception from Invoke reaches the caller unchanged.
 */
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class MarkerHandlerProxy : Codice.CM.Interfaces.IMarkerHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// The server and invoker are stored without checks and assigned only here, so one proxy
        /// instance always talks to one server through one invoker.
        /// </summary>
        public MarkerHandlerProxy(
            PlasticServer server,
            IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The method returns the Response flag of the bool reply. The whole MarkerInfo is sent,
        /// not just a name or id, and the proxy itself compares nothing.
        /// </summary>
        bool Codice.CM.Interfaces.IMarkerHandler.CheckMarkerExists(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.MarkerInfo mkInfo)
        {
            PlasticPipe.PlasticProtocol.Messages.CheckMarkerExistsMessage request =
                new PlasticPipe.PlasticProtocol.Messages.CheckMarkerExistsMessage();

            request.RepId = repId;
            request.MarkerInfo = mkInfo;

            PlasticPipe.PlasticProtocol.Messages.BoolResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.BoolResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.CheckMarkerExists,
                request,
                response);

            return response.Response;
        }

        /// <summary>
        /// The MarkerInfo from the reply is returned rather than the one passed in, so callers get
        /// whatever the response carries and not their own argument back.
        /// </summary>
        Codice.CM.Common.MarkerInfo Codice.CM.Interfaces.IMarkerHandler.CreateMarker(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.MarkerInfo mkInfo)
        {
            PlasticPipe.PlasticProtocol.Messages.CreateMarkerMessage request =
                new PlasticPipe.PlasticProtocol.Messages.CreateMarkerMessage();

            request.RepId = repId;
            request.MarkerInfo = mkInfo;

            PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.CreateMarker,
                request,
                response);

            return response.MarkerInfo;
        }

        /// <summary>
        /// This follows the same flow as the two-argument CreateMarker but uses a separate message
        /// type and method identifier. Those also carry utcTimeTicks, passed unchanged as a ulong,
        /// while the other overload sends no time value at all.
        /// </summary>
        Codice.CM.Common.MarkerInfo Codice.CM.Interfaces.IMarkerHandler.CreateMarker(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.MarkerInfo mkInfo,
            ulong utcTimeTicks)
        {
            PlasticPipe.PlasticProtocol.Messages.CreateMarkerWithUtcTimeTicksMessage request =
                new PlasticPipe.PlasticProtocol.Messages.CreateMarkerWithUtcTimeTicksMessage();

            request.RepId = repId;
            request.MarkerInfo = mkInfo;
            request.UtcTimeTicks = utcTimeTicks;

            PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.CreateMarkerWithUtcTimeTicks,
                request,
                response);

            return response.MarkerInfo;
        }

        /// <summary>
        /// Nothing is read back from the VoidMessage, and the method returns as soon as Invoke
        /// returns.
        /// </summary>
        void Codice.CM.Interfaces.IMarkerHandler.DeleteMarker(
            Codice.CM.Common.RepId repId,
            long markerId)
        {
            PlasticPipe.PlasticProtocol.Messages.DeleteMarkerMessage request =
                new PlasticPipe.PlasticProtocol.Messages.DeleteMarkerMessage();

            request.RepId = repId;
            request.MarkerId = markerId;

            PlasticPipe.PlasticProtocol.Messages.VoidMessage response =
                new PlasticPipe.PlasticProtocol.Messages.VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.DeleteMarker,
                request,
                response);
        }

        /// <summary>
        /// newName is sent as given, with no empty or null check in the proxy.
        /// </summary>
        void Codice.CM.Interfaces.IMarkerHandler.RenameMarker(
            Codice.CM.Common.RepId repId,
            long markerId,
            string newName)
        {
            PlasticPipe.PlasticProtocol.Messages.RenameMarkerMessage request =
                new PlasticPipe.PlasticProtocol.Messages.RenameMarkerMessage();

            request.RepId = repId;
            request.MarkerId = markerId;
            request.NewName = newName;

            PlasticPipe.PlasticProtocol.Messages.VoidMessage response =
                new PlasticPipe.PlasticProtocol.Messages.VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.RenameMarker,
                request,
                response);
        }

        /// <summary>
        /// Both ids are plain longs placed side by side in the request as MarkerId and CsetId, so
        /// swapping the arguments still compiles and would target the wrong objects.
        /// </summary>
        void Codice.CM.Interfaces.IMarkerHandler.MarkChangeset(
            Codice.CM.Common.RepId repId,
            long markerId,
            long csetId)
        {
            PlasticPipe.PlasticProtocol.Messages.MarkChangesetMessage request =
                new PlasticPipe.PlasticProtocol.Messages.MarkChangesetMessage();

            request.RepId = repId;
            request.MarkerId = markerId;
            request.CsetId = csetId;

            PlasticPipe.PlasticProtocol.Messages.VoidMessage response =
                new PlasticPipe.PlasticProtocol.Messages.VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.MarkChangeset,
                request,
                response);
        }

        /// <summary>
        /// MarkerInfoResponseMessage is shared with both CreateMarker overloads and with
        /// GetMarkerInfoByName; only the request type and method identifier differ.
        /// </summary>
        Codice.CM.Common.MarkerInfo Codice.CM.Interfaces.IMarkerHandler.GetMarkerInfo(
            Codice.CM.Common.RepId repId,
            long markerId)
        {
            PlasticPipe.PlasticProtocol.Messages.GetMarkerInfoMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetMarkerInfoMessage();

            request.RepId = repId;
            request.MarkerId = markerId;

            PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetMarkerInfo,
                request,
                response);

            return response.MarkerInfo;
        }

        /// <summary>
        /// The marker is looked up by name instead of by id, and the reply is read the same way as
        /// in GetMarkerInfo.
        /// </summary>
        Codice.CM.Common.MarkerInfo Codice.CM.Interfaces.IMarkerHandler.GetMarkerInfoByName(
            Codice.CM.Common.RepId repId,
            string markerName)
        {
            PlasticPipe.PlasticProtocol.Messages.GetMarkerInfoByNameMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetMarkerInfoByNameMessage();

            request.RepId = repId;
            request.MarkerName = markerName;

            PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.MarkerInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetMarkerInfoByName,
                request,
                response);

            return response.MarkerInfo;
        }

        /// <summary>
        /// The response's MarkerInfoList, typed as an array, is returned with no copy or null
        /// check, so an empty or missing list reaches the caller as the reply holds it.
        /// </summary>
        Codice.CM.Common.MarkerInfo[] Codice.CM.Interfaces.IMarkerHandler.GetMarkerList(
            Codice.CM.Common.RepId repId)
        {
            PlasticPipe.PlasticProtocol.Messages.GetMarkerListMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetMarkerListMessage();

            request.RepId = repId;

            PlasticPipe.PlasticProtocol.Messages.MarkerInfoListResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.MarkerInfoListResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetMarkerList,
                request,
                response);

            return response.MarkerInfoList;
        }

        /// <summary>
        /// This hands out the same invoker used for every marker call and is reachable only through
        /// an IPlasticProtocolProxy reference.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// These fields are set only in the constructor, and nothing in this class writes them
        /// afterward.
        /// </summary>
        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
