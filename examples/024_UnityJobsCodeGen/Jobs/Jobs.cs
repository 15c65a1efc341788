// A small job assembly for the Jobs post-processor to work on, as a game's would be: its jobs, over the engine's job
// API from the engine stand-in's assembly.
using Unity.Jobs;

namespace Jobs
{
    public struct SumJob : IJob
    {
        public int A, B, Sum;
        public void Execute() => Sum = A + B;
    }
}
