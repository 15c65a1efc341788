/*
 * Client proxy for cloud workspace operations. Each ICloudWorkspaceHandler method fills a request
 * message, pairs it with a response message, and passes both with a PlasticMethods id to the
 * shared IInvokeMethod for the stored server. Calls that need only a workspace id reuse the
 * generic GuidMessage, and GetList sends an empty VoidMessage as its request. Only GetList and
 * GetConfig return data, read from the response after Invoke; the rest use a VoidMessage response.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class CloudWorkspaceHandlerProxy :
        ICloudWorkspaceHandler, IPlasticProtocolProxy
    {
        public CloudWorkspaceHandlerProxy(
            PlasticServer server,
            IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The create info is sent as is in a single request, paired with an empty response.
        /// </summary>
        void ICloudWorkspaceHandler.Create(CloudWorkspaceCreateInfo info)
        {
            CloudWorkspaceHandlerCreateMessage request =
                new CloudWorkspaceHandlerCreateMessage();

            request.Info = info;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerCreate,
                request,
                response);
        }

        /// <summary>
        /// The request carries no payload, so a VoidMessage serves as the request too; the result
        /// is the response's List.
        /// </summary>
        List<CloudWorkspaceInfo> ICloudWorkspaceHandler.GetList()
        {
            VoidMessage request = new VoidMessage();

            CloudWorkspaceHandlerGetListResponseMessage response =
                new CloudWorkspaceHandlerGetListResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerGetList,
                request,
                response);

            return response.List;
        }

        /// <summary>
        /// The config type is fully qualified, and the workspace id travels in a plain GuidMessage.
        /// </summary>
        Codice.CM.Common.CloudWorkspaceConfig ICloudWorkspaceHandler.GetConfig(
            Guid nwkId)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = nwkId;

            CloudWorkspaceHandlerGetConfigResponseMessage response =
               new CloudWorkspaceHandlerGetConfigResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerGetConfig,
                request,
                response);

            return response.Config;
        }

        /// <summary>
        /// Setting needs both the id and the config, so a dedicated message is used instead of
        /// GuidMessage.
        /// </summary>
        void ICloudWorkspaceHandler.SetConfig(
            Guid nwkId,
            Codice.CM.Common.CloudWorkspaceConfig config)
        {
            CloudWorkspaceHandlerSetConfigMessage request =
               new CloudWorkspaceHandlerSetConfigMessage();

            request.NwkId = nwkId;
            request.Config = config;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
               mServer,
               PlasticMethods.CloudWorkspaceHandlerSetConfig,
               request,
               response);
        }

        /// <summary>
        /// Shares the GuidMessage request shape with GetConfig; only the method id tells the two
        /// operations apart.
        /// </summary>
        void ICloudWorkspaceHandler.Delete(Guid nwkId)
        {
            GuidMessage request = new GuidMessage();
            request.Guid = nwkId;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerDelete,
                request,
                response);
        }

        /// <summary>
        /// The mount is tied to its workspace by sending nwkId alongside the mount info.
        /// </summary>
        void ICloudWorkspaceHandler.AddMount(
            Guid nwkId,
            CloudWorkspaceMountInfo mount)
        {
            CloudWorkspaceHandlerAddMountMessage request =
                new CloudWorkspaceHandlerAddMountMessage();

            request.NwkId = nwkId;
            request.Mount = mount;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerAddMount,
                request,
                response);
        }

        /// <summary>
        /// Identifies the mount by its own Guid together with the workspace Guid.
        /// </summary>
        void ICloudWorkspaceHandler.DeleteMount(
            Guid nwkId,
            Guid mountId)
        {
            CloudWorkspaceHandlerDeleteMountMessage request =
                new CloudWorkspaceHandlerDeleteMountMessage();

            request.NwkId = nwkId;
            request.MountId = mountId;

            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticMethods.CloudWorkspaceHandlerDeleteMount,
                request,
                response);
        }

        /// <summary>
        /// Returns the invoker for code that sees only the IPlasticProtocolProxy view.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
