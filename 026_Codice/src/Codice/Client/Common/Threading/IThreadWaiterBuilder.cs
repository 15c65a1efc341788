/*
 * Hands out thread waiters, modal or not, with or without a timer interval in milliseconds. It
 * also builds standalone timers that call a TimerTick delegate.
 */
namespace Codice.Client.Common.Threading
{
    public interface IThreadWaiterBuilder
    {
        IThreadWaiter GetWaiter();
        IThreadWaiter GetWaiter(int timerIntervalMilliseconds);

        IThreadWaiter GetModalWaiter();
        IThreadWaiter GetModalWaiter(int timerIntervalMilliseconds);

        IPlasticTimer GetTimer(
            int timerIntervalMilliseconds,
            ThreadWaiter.TimerTick timerTickDelegate);
    }
}
