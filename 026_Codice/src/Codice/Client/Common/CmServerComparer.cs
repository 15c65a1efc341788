/*
 * Server comparer whose info handlers come from the CmConnection singleton and which never reports
 * a given server as the same one.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.Common
{
    class CmServerComparer : ServerComparer
    {
        protected override IInfoHandler GetInfoHandler(string server)
        {
            return CmConnection.Get().GetInfoHandler(server);
        }

        public override bool IsSameServer(string server)
        {
            return false;
        }
    }
}
