// Stand-in for the engine's job API (Unity.Jobs, Unity.Jobs.LowLevel.Unsafe): the job interface naming its producer
// and the producer that runs a job from its address, as the Jobs post-processor's generated entry points call it.
using System;
using Unity.Jobs.LowLevel.Unsafe;

namespace Unity.Jobs.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class JobProducerTypeAttribute : Attribute
    {
        public JobProducerTypeAttribute(Type producerType) => ProducerType = producerType;
        public Type ProducerType { get; }
    }
}

namespace Unity.Jobs
{
    [JobProducerType(typeof(JobProducer))]
    public interface IJob
    {
        void Execute();
    }

    public static class JobProducer
    {
        public static unsafe void Execute<T>(T* jobData) where T : unmanaged, IJob => jobData->Execute();
    }
}
