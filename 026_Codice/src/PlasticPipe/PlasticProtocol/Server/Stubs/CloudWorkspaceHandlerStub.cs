/*
 * Serves the cloud workspace requests of the binary protocol by handing each one to an
 * ICloudWorkspaceHandler. Handles checks the method against a range set in the constructor, and
 * ProcessMessage picks a private method by enum value. Each private method deserializes its
 * request, calls finished.Notify(), calls the handler and returns a response message. Operations
 * with no result return a VoidMessage. Both routing members are explicit IStub implementations, so
 * they can be called only through the interface.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    class CloudWorkspaceHandlerStub : IStub
    {
        /// <summary>
        /// Membership depends only on the range from CloudWorkspaceHandlerCreate to
        /// CloudWorkspaceHandlerDeleteMount. Any enum value declared between those two is claimed,
        /// even if the switch below has no case for it.
        /// </summary>
        bool IStub.Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        INetworkMessage IStub.ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            switch (method)
            {
                case PlasticMethods.CloudWorkspaceHandlerCreate:
                    return Create(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerGetList:
                    return GetList(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerGetConfig:
                    return GetConfig(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerSetConfig:
                    return SetConfig(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerDelete:
                    return Delete(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerAddMount:
                    return AddMount(reader, finished);

                case PlasticMethods.CloudWorkspaceHandlerDeleteMount:
                    return DeleteMount(reader, finished);

                // Null is returned only here, for a method that has no case.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Passes the deserialized workspace info to the handler. Nothing comes back except a
        /// VoidMessage.
        /// </summary>
        INetworkMessage Create(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CloudWorkspaceHandlerCreateMessage message = new CloudWorkspaceHandlerCreateMessage();
            message.Deserialize(reader);

            finished.Notify();

            mCloudWorkspaceHandler.Create(message.Info);

            return new VoidMessage();
        }

        /// <summary>
        /// Deserializes a VoidMessage even though no field of the request is used. This keeps the
        /// same read-then-Notify order as the other methods before the handler is asked for the
        /// list.
        /// </summary>
        INetworkMessage GetList(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            VoidMessage message = new VoidMessage();
            message.Deserialize(reader);

            finished.Notify();

            List<CloudWorkspaceInfo> response = mCloudWorkspaceHandler.GetList();

            return new CloudWorkspaceHandlerGetListResponseMessage { List = response };
        }

        /// <summary>
        /// The request is a bare GuidMessage. The same message type is read by Delete, so these two
        /// requests differ only in their enum value.
        /// </summary>
        INetworkMessage GetConfig(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage message = new GuidMessage();
            message.Deserialize(reader);

            finished.Notify();

            CloudWorkspaceConfig response = mCloudWorkspaceHandler.GetConfig(message.Guid);

            return new CloudWorkspaceHandlerGetConfigResponseMessage { Config = response };
        }

        /// <summary>
        /// Takes a workspace id and a config from the request and returns a VoidMessage.
        /// </summary>
        INetworkMessage SetConfig(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CloudWorkspaceHandlerSetConfigMessage message = new CloudWorkspaceHandlerSetConfigMessage();
            message.Deserialize(reader);

            finished.Notify();

            mCloudWorkspaceHandler.SetConfig(message.NwkId, message.Config);

            return new VoidMessage();
        }

        INetworkMessage Delete(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GuidMessage message = new GuidMessage();
            message.Deserialize(reader);

            finished.Notify();

            mCloudWorkspaceHandler.Delete(message.Guid);

            return new VoidMessage();
        }

        /// <summary>
        /// AddMount and DeleteMount both send the workspace id first. The second value is the mount
        /// itself for AddMount and only its id for DeleteMount.
        /// </summary>
        INetworkMessage AddMount(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CloudWorkspaceHandlerAddMountMessage message = new CloudWorkspaceHandlerAddMountMessage();
            message.Deserialize(reader);

            finished.Notify();

            mCloudWorkspaceHandler.AddMount(message.NwkId, message.Mount);

            return new VoidMessage();
        }

        INetworkMessage DeleteMount(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CloudWorkspaceHandlerDeleteMountMessage message = new CloudWorkspaceHandlerDeleteMountMessage();
            message.Deserialize(reader);

            finished.Notify();

            mCloudWorkspaceHandler.DeleteMount(message.NwkId, message.MountId);

            return new VoidMessage();
        }

        /// <summary>
        /// The range ends are CloudWorkspaceHandlerCreate and CloudWorkspaceHandlerDeleteMount. A
        /// new cloud workspace method declared outside them in the enum is never routed to this
        /// stub.
        /// </summary>
        internal CloudWorkspaceHandlerStub(ICloudWorkspaceHandler handler)
        {
            mCloudWorkspaceHandler = handler;
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CloudWorkspaceHandlerCreate;
            mMethodRange.End = PlasticMethods.CloudWorkspaceHandlerDeleteMount;
        }

        MethodRange mMethodRange;
        ICloudWorkspaceHandler mCloudWorkspaceHandler;
    }
}
