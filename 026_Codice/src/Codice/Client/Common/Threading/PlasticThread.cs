/*
 * Holds Operation, the parameterless delegate type that waiters run.
 */
namespace Codice.Client.Common.Threading
{
    public static class PlasticThread
    {
        public delegate void Operation();
    }
}
