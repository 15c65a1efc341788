/*
 * kqueue event filter identifiers as 16-bit signed values, matching the kevent filter numbers -1
 * to -11.
 */
namespace PlasticGui.Kqueue
{
    internal enum EventFilter : short
    {
        Read = -1,
        Write = -2,
        Aio = -3,
        Vnode = -4,
        Proc = -5,
        Signal = -6,
        Timer = -7,
        MachPort = -8,
        FS = -9,
        User = -10,
        VM = -11
    }
}
