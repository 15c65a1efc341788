/*
 * Creates timers that call a TimerTick delegate. They can be modal or not, and the interval in
 * milliseconds can be given or left out.
 */
namespace Codice.Client.Common.Threading
{
    public interface IPlasticTimerBuilder
    {
        IPlasticTimer Get(
            bool bModalMode,
            ThreadWaiter.TimerTick timerTickDelegate);

        IPlasticTimer Get(
            bool bModalMode,
            int timerIntervalMilliseconds,
            ThreadWaiter.TimerTick timerTickDelegate);
    }
}
