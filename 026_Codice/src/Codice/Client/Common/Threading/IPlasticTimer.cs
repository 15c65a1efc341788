/*
 * A minimal timer with Start and Stop. The tick delegate is given when the builder creates it.
 */
namespace Codice.Client.Common.Threading
{
    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }
}
