// Part of the version-control server stand-in: hands each request to the stub that serves its method. 026's own
// StubList asks each stub whether a method lies in its span of PlasticMethods, but that enum is declared in
// alphabetical order, so those spans hold the wrong methods (the repository span is empty); this list names the
// methods instead.
using System.Collections.Generic;

using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server;
using PlasticPipe.PlasticProtocol.Server.Stubs;

namespace CodiceServer
{
    class MethodStubList : ConnectionFromClient.IStubList
    {
        public void Register(IStub stub, params PlasticMethods[] methods)
        {
            foreach (PlasticMethods method in methods)
                mStubs[method] = stub;
        }

        IStub ConnectionFromClient.IStubList.FindStub(PlasticMethods method)
        {
            IStub result;
            return mStubs.TryGetValue(method, out result) ? result : null;
        }

        readonly Dictionary<PlasticMethods, IStub> mStubs = new Dictionary<PlasticMethods, IStub>();
    }
}
