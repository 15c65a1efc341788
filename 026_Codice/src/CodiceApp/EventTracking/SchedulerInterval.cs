/*
 * Chooses the send interval in milliseconds: 900000 (15 minutes) when a login exists, otherwise
 * 30000 (30 seconds).
 */
namespace CodiceApp.EventTracking
{
    public static class SchedulerInterval
    {
        public static int Get(bool existsLogin)
        {
            if (existsLogin)
                return SCHEDULER_INTERVAL_LOGIN;

            return SCHEDULER_INTERVAL_MS;
        }

        const int SCHEDULER_INTERVAL_LOGIN = 900000;
        const int SCHEDULER_INTERVAL_MS = 30000;
    }
}
