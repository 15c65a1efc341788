/*
 * Serves marker requests. Handles claims the methods from CheckMarkerExists through GetMarkerList,
 * and ProcessMessage sends the nine named ones to matching private methods. Each of these methods
 * follows the same order: deserialize its request message from the reader, call Notify on
 * finished, call the injected IMarkerHandler with fields taken from the request, and wrap the
 * result. Lookups and creations answer with a MarkerInfo, a MarkerInfo array or a bool response.
 * Deleting, renaming and marking a changeset answer with an empty VoidMessage.
 */
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class MarkerHandlerStub : IStub
    {
        internal MarkerHandlerStub(IMarkerHandler handler)
        {
            mMarkerHandler = handler;

            // As in the other stubs, containment is checked by enum order. The switch below
            // handles only the named cases, and anything else in the range gets null.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CheckMarkerExists;
            mMethodRange.End = PlasticMethods.GetMarkerList;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method, PlasticBinaryReader reader, IStubReadFinished finished)
        {
            switch (method)
            {
                case PlasticMethods.CheckMarkerExists:
                    return CheckMarkerExists(reader, finished);

                case PlasticMethods.CreateMarker:
                    return CreateMarker(reader, finished);

                case PlasticMethods.CreateMarkerWithUtcTimeTicks:
                    return CreateMarkerWithUtcTimeTicks(reader, finished);

                case PlasticMethods.DeleteMarker:
                    return DeleteMarker(reader, finished);

                case PlasticMethods.RenameMarker:
                    return RenameMarker(reader, finished);

                case PlasticMethods.MarkChangeset:
                    return MarkChangeset(reader, finished);

                case PlasticMethods.GetMarkerInfo:
                    return GetMarkerInfo(reader, finished);

                case PlasticMethods.GetMarkerInfoByName:
                    return GetMarkerInfoByName(reader, finished);

                case PlasticMethods.GetMarkerList:
                    return GetMarkerList(reader, finished);

                default:
                    return null;
            }
        }

        INetworkMessage CheckMarkerExists(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CheckMarkerExistsMessage reqMessage = new CheckMarkerExistsMessage();
            reqMessage.Deserialize(reader);

            // In every method here, Notify is called right after the read, so reading is finished
            // before any handler work starts.
            finished.Notify();

            // The request carries a whole MarkerInfo rather than just an id, and the bool from the
            // handler goes back as the response.
            bool bRes = mMarkerHandler.CheckMarkerExists(reqMessage.RepId, reqMessage.MarkerInfo);

            return new BoolResponseMessage()
            {
                Response = bRes
            };
        }

        INetworkMessage CreateMarker(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateMarkerMessage reqMessage = new CreateMarkerMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The response carries the MarkerInfo returned by the handler, not the one sent in the
            // request.
            Codice.CM.Common.MarkerInfo markerInfo = mMarkerHandler.CreateMarker(
                reqMessage.RepId, reqMessage.MarkerInfo);

            return new MarkerInfoResponseMessage()
            {
                MarkerInfo = markerInfo
            };
        }

        INetworkMessage CreateMarkerWithUtcTimeTicks(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateMarkerWithUtcTimeTicksMessage reqMessage = new CreateMarkerWithUtcTimeTicksMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // This works like CreateMarker, except that the request also carries UtcTimeTicks,
            // which goes to the three-argument CreateMarker overload.
            Codice.CM.Common.MarkerInfo markerInfo = mMarkerHandler.CreateMarker(
                reqMessage.RepId, reqMessage.MarkerInfo, reqMessage.UtcTimeTicks);

            return new MarkerInfoResponseMessage()
            {
                MarkerInfo = markerInfo
            };
        }

        INetworkMessage DeleteMarker(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DeleteMarkerMessage reqMessage = new DeleteMarkerMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // Deletion needs only the repository id and the marker id. The VoidMessage returned
            // below carries no data.
            mMarkerHandler.DeleteMarker(reqMessage.RepId, reqMessage.MarkerId);

            return new VoidMessage();
        }

        INetworkMessage RenameMarker(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            RenameMarkerMessage reqMessage = new RenameMarkerMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The marker is chosen by id and given NewName. Nothing from the handler is sent back.
            mMarkerHandler.RenameMarker(
                reqMessage.RepId, reqMessage.MarkerId, reqMessage.NewName);

            return new VoidMessage();
        }

        INetworkMessage MarkChangeset(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            MarkChangesetMessage reqMessage = new MarkChangesetMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The marker id and the changeset id CsetId are passed together with the repository
            // id, and the reply is empty.
            mMarkerHandler.MarkChangeset(
                reqMessage.RepId, reqMessage.MarkerId, reqMessage.CsetId);

            return new VoidMessage();
        }

        INetworkMessage GetMarkerInfo(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetMarkerInfoMessage reqMessage = new GetMarkerInfoMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            Codice.CM.Common.MarkerInfo markerInfo = mMarkerHandler.GetMarkerInfo(
                reqMessage.RepId, reqMessage.MarkerId);

            return new MarkerInfoResponseMessage()
            {
                MarkerInfo = markerInfo
            };
        }

        INetworkMessage GetMarkerInfoByName(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetMarkerInfoByNameMessage reqMessage = new GetMarkerInfoByNameMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The lookup by name returns the same MarkerInfoResponseMessage type as the lookup by
            // id above.
            Codice.CM.Common.MarkerInfo markerInfo = mMarkerHandler.GetMarkerInfoByName(
                reqMessage.RepId, reqMessage.MarkerName);

            return new MarkerInfoResponseMessage()
            {
                MarkerInfo = markerInfo
            };
        }

        INetworkMessage GetMarkerList(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetMarkerListMessage reqMessage = new GetMarkerListMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The whole array from the handler is sent in a single MarkerInfoListResponseMessage.
            Codice.CM.Common.MarkerInfo[] markers = mMarkerHandler.GetMarkerList(
                reqMessage.RepId);

            return new MarkerInfoListResponseMessage()
            {
                MarkerInfoList = markers
            };
        }

        /// <summary>
        /// Set once in the constructor and used by every request method.
        /// </summary>
        IMarkerHandler mMarkerHandler;
        MethodRange mMethodRange;
    }
}
