/*
 * Holds an inclusive pair of enum bounds. Contains compares underlying values, so a Begin that
 * comes after End matches nothing.
 */
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    public class MethodRange
    {
        public PlasticMethods Begin;
        public PlasticMethods End;

        public bool Contains(PlasticMethods method)
        {
            return method >= Begin && method <= End;
        }
    }
}
