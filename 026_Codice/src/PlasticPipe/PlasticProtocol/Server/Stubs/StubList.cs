/*
 * Keeps the server's request stubs: RegisterHandler wraps each named handler object in its
 * matching stub, and FindStub returns the first stub that claims an incoming method ID. The
 * negotiation object from SetNegotiateActiveDirectory is read only when "SecurityHandler" is
 * registered, so it must be set before that registration to reach the security stub.
 */
using System.Collections.Generic;

using static PlasticPipe.PlasticProtocol.Server.ConnectionFromClient;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    public class StubList : IStubList
    {
        /// <summary>
        /// Unknown names are ignored without error. Each handler is cast with as, so an object of
        /// the wrong type leaves its stub with a null handler; only "CacheHandler" skips
        /// registration for a null handler. Registering the same name twice adds a second stub that
        /// FindStub never reaches for methods the first one claims.
        /// </summary>
        public void RegisterHandler(
            string name,
            object handler)
        {
            switch(name)
            {
            case "RepositoryHandler":
                mStubs.Add(new RepositoryHandlerStub(
                    handler as Codice.CM.Interfaces.IRepositoryHandler));
                break;
            case "BranchHandler":
                mStubs.Add(new BranchHandlerStub(
                    handler as Codice.CM.Interfaces.IBranchHandler));
                break;
            case "TriggerHandler":
                mStubs.Add(new TriggerHandlerStub(
                    handler as Codice.CM.Interfaces.ITriggerHandler));
                break;
            case "LinkHandler":
                mStubs.Add(new LinkHandlerStub(
                    handler as Codice.CM.Interfaces.ILinkHandler));
                break;
            case "AttributeHandler":
                mStubs.Add(new AttributeHandlerStub(
                    handler as Codice.CM.Interfaces.IAttributeHandler));
                break;
            case "MarkerHandler":
                mStubs.Add(new MarkerHandlerStub(
                    handler as Codice.CM.Interfaces.IMarkerHandler));
                break;
            case "LockHandler":
                mStubs.Add(new LockHandlerStub(
                    handler as Codice.CM.Interfaces.ILockHandler));
                break;
            case "ReviewHandler":
                mStubs.Add(new ReviewHandlerStub(
                    handler as Codice.CM.Interfaces.IReviewHandler));
                break;
            case "ItemHandler":
                mStubs.Add(new ItemHandlerStub(
                    handler as Codice.CM.Interfaces.IItemHandler));
                break;
            case "InfoHandler":
                mStubs.Add(new InfoHandlerStub(
                    handler as Codice.CM.Interfaces.IInfoHandler));
                break;
            case "SecurityHandler":
                mStubs.Add(new SecurityHandlerStub(
                    handler as Codice.CM.Interfaces.ISecurityHandler,
                    mNegotiateActiveDirectory));
                break;
            case "CacheHandler":
                if (handler != null)
                    mStubs.Add(new CacheHandlerStub(
                        handler as Codice.CM.Interfaces.ICacheHandler));
                break;
            case "ReplicationHandler":
                mStubs.Add(new ReplicationHandlerStub(
                    handler as Codice.CM.Interfaces.IReplicationHandler));
                break;
            case "ForwardHandler":
                mStubs.Add(new ForwardHandlerStub(
                    handler as Codice.CM.Interfaces.IForwardHandler));
                break;
            case "CloudWorkspaceHandler":
                mStubs.Add(new CloudWorkspaceHandlerStub(
                    handler as Codice.CM.Interfaces.ICloudWorkspaceHandler));
                break;
            }
        }

        public void SetNegotiateActiveDirectory(
            SecurityHandlerStub.INegotiateActiveDirectory negotiateActiveDirectory)
        {
            mNegotiateActiveDirectory = negotiateActiveDirectory;
        }

        IStub IStubList.FindStub(PlasticMethods method)
        {
            // Linear scan in registration order: the first stub whose Handles returns true wins,
            // and null means no registered stub claims the method.
            foreach (IStub stub in mStubs)
                if (stub.Handles(method))
                    return stub;

            return null;
        }

        List<IStub> mStubs = new List<IStub>();

        SecurityHandlerStub.INegotiateActiveDirectory mNegotiateActiveDirectory;
    }
}
